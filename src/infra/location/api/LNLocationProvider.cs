/*
 * Base class for GPS location sources. Every method here returns a neutral default (null, 0,
 * false, or does nothing), and subclasses override what they support. It holds state for
 * subclasses: the timeout flag, the current status, the last location record and the GPS position.
 * GpsStatus and GpsPosition only read that state, so subclasses must set nStatus and m_gpsPosition
 * themselves.
 */
using System;

using com.renvavo.amaze.engine;

namespace com.renvavo.infra.location.api
{
    public class LNLocationProvider : IDisposable
    {
        /// <summary>
        /// This field is public and not constant, so any code can change the threshold at run time.
        /// </summary>
        public static int MIN_SPEED_FOR_AZIMUTH_CHANGE_IN_METERS_PER_SECOND = 2;

        public enum ProviderType : byte { BASE, DEMO, REAL };
        /// <summary>
        /// Values start at 1, so a zero byte names no unit.
        /// </summary>
        public enum UNIT : byte { UNIT_METRIC_METERS = 1, UNIT_METRIC_KM, UNIT_IPERIAL_FEET, UNIT_IPERIAL_MILES };
        /// <summary>
        /// Starts at -1, so GPS_OFFLINE is 0, GPS_NO_SATTELITES 1, GPS_OK 2, GPS_DEMO_OK 3 and
        /// GPS_NO_PROTOCOL 4.
        /// </summary>
        public enum GpsStatuses { GPS_UNDEFINED = -1, GPS_OFFLINE, GPS_NO_SATTELITES, GPS_OK, GPS_DEMO_OK, GPS_NO_PROTOCOL };

        protected bool _timedOut = false;

        /// <summary>
        /// Indicates whether a recent signal from the GPS has been lost for 5 seconds. 
        /// (# 3504 bug number)
        /// </summary>
        public bool TimedOut
        {
            get { return _timedOut; }
            set { _timedOut = value; }
        }

        protected LocationRecord locationRecord;
        /// <summary>
        /// Stays undefined until a subclass sets it.
        /// </summary>
        protected GpsStatuses nStatus = GpsStatuses.GPS_UNDEFINED;

        public virtual byte getType()
        {
            return (byte)ProviderType.BASE;
        }

        public virtual void start()
        { }

        public virtual void stop(bool exitApp)
        { }

        public virtual LocationRecord getLocationRecord()
        {
            return null;
        }

        public virtual double getAzimuth()
        {
            return 0;
        }

        public virtual double getSpeed(UNIT units)
        {
            return 0;
        }

        public virtual double getPrecision(int measurmentMethod)
        {
            return 0;
        }

        public GpsStatuses GpsStatus
        {
            get { return nStatus; }
        }

        public virtual int getTimePercisionInterval()
        {
            return 0;
        }

        protected Coord m_gpsPosition;
        public Coord GpsPosition
        {
            get { return m_gpsPosition; }
        }

        public virtual void Dispose() { }
        public virtual void Close() { }

        protected virtual void Dispose(bool disposing) { }

        public virtual bool IsOpen
        {
            get { return false; }
        }

        /// <summary>
        /// Change GPS URL in runtime
        /// </summary>
        /// <param name="newGpsUrl"></param>
        public virtual void FinishReadWorkingLoop(string newGpsUrl)
        {
                
        }

        public virtual string[] GetSerialPorts()
        {
            return null;
        }

        public virtual bool ReadOn
        {
            get { return false; }
            set { }
        }
    }
}
