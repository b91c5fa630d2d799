using System;

namespace com.microsoft.gps
{
    #region EventArgs

    /// <summary>
    /// Contains the new status and old status of the GPS device 
    /// whenever the status changes.
    /// </summary>
    public class DeviceStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction and exposed only through a read-only property, so every handler of
        /// one notification sees the same state.
        /// </summary>
        private GpsDeviceState deviceState;

        // For the DeviceStateChanged event.
        public DeviceStateChangedEventArgs(GpsDeviceState deviceState)
        {
            this.deviceState = deviceState;
        }

        /// <summary>
        /// Gets the current status of the GPS receiver.
        /// </summary>
        public GpsDeviceState DeviceState
        {
            get { return this.deviceState; }
        }
    }

    #endregion
}
