/*
 * Abstract callbacks for route progress: remaining distance and time, a change of current and next
 * driving direction, the start of a new route calculation, and the end of the route.
 */
namespace com.renvavo.amaze.tbt
{
    public abstract class NavigationListener
    {
        public abstract void remainingTimeAndDistanceChanged(int remainingDistanceToNextTurn, int reminaingTimeToDestination, int reminingDistanceToDestination);

        public abstract void drivingDirectionChanged(com.renvavo.amaze.dataitems.DrivingDirection currentDrivingDirection, com.renvavo.amaze.dataitems.DrivingDirection nextDrivingDirection);

        public abstract void calculatingNewRoute();

        public abstract void routeEnded();
    }
}
