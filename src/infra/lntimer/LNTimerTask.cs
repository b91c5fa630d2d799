namespace com.renvavo.infra.lntimer
{
    /// <summary>
    /// Work that LNTimer runs: timerTaskTick is called on the timer thread each time the task's
    /// delay has elapsed, not on the UI thread.
    /// </summary>
    public interface LNTimerTask
    {
        void timerTaskTick();
    }
}
