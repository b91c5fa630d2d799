namespace com.renvavo.infra.ui
{
    /// <summary>
    /// Keeps the screen backlight on while navigation runs. On the phone this holds the backlight
    /// device at full power; this host has no backlight to drive, so it is a plain on/off flag:
    /// Activate turns it on, Release turns it off.
    /// </summary>
    public class Backlight
    {
        private bool lightOn;

        public Backlight()
        {
            lightOn = false;
        }

        public bool isLightOn()
        {
            return lightOn;
        }

        /// <summary>
        /// Keeps the backlight on until Release.
        /// </summary>
        public void Activate()
        {
            lightOn = true;
        }

        /// <summary>
        /// Lets the backlight follow the system's idle timeout again.
        /// </summary>
        public void Release()
        {
            lightOn = false;
        }
    }
}
