using System;

using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.infra.lntimer;
using com.renvavo.infra.location.api;

namespace com.renvavo.amaze.tbt
{
    /// <summary>
    /// Turn-by-turn guidance along the route in DataManager.routeDirectInstructions. Once a second,
    /// on the LNTimer thread, it matches the driver's position to a route leg, reports the current
    /// and next driving directions and the remaining distances and time, speaks the alerts for the
    /// next turn as it comes closer, and reports arrival. A driver who stays off the route is
    /// reported through calculatingNewRoute, which requests a new route from the driver's position.
    /// </summary>
    public class Navigator : LNTimerTask
    {
        /// <summary>
        /// Distances before a turn, in metres, at which its alerts are spoken: the third before
        /// last (said at the first chance, or at the second if the first was missed), the second
        /// and the first before last (with a distance prompt), and the last (the manoeuvre alone).
        /// They follow the measurement system, see setAlertDistanceInMeters.
        /// </summary>
        public static int THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE;
        public static int THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE;
        public static int TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN;
        public static int ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN;
        public static int LAST_ALERT_DIST_FROM_TURN;

        /// <summary>
        /// The distance prompts (Narrator codes) spoken with the alerts above, in metres or in
        /// feet and miles, see setMeasurmentSystemCodes.
        /// </summary>
        public static int code_three_before_last_alert_dist_from_turn_first_chance;
        public static int code_three_before_last_alert_dist_from_turn_second_chance;
        public static int code_two_before_last_alert_dist_from_turn;
        public static int code_one_before_last_alert_dist_from_turn;

        private const int TICK_IN_MILLIS = 1000;

        /// <summary>
        /// The driver is off the route when farther than this from it for OFF_ROUTE_TICKS ticks
        /// in a row.
        /// </summary>
        private const int OFF_ROUTE_DISTANCE_IN_METERS = 60;
        private const int OFF_ROUTE_TICKS = 3;

        /// <summary>
        /// Legs after the driver's leg that are tried when matching the next position.
        /// </summary>
        private const int LEGS_SEARCHED_AHEAD = 30;

        /// <summary>
        /// How far the alerts for the next turn have got.
        /// </summary>
        private const int ALERT_NONE = 0;
        private const int ALERT_THREE_BEFORE_LAST = 1;
        private const int ALERT_TWO_BEFORE_LAST = 2;
        private const int ALERT_ONE_BEFORE_LAST = 3;
        private const int ALERT_LAST = 4;

        private DataManager dataManager;
        private object sync = new object();
        private volatile bool paused = true;
        private volatile Coord jitterCoord;
        private RouteLegs routeLegs = new RouteLegs();

        // The route being driven.
        private Coord[] routeCoords;
        private DrivingDirection[] directions;
        private int[] directionCoordIndex;
        private double[] distanceFromStart;

        // Progress along the route.
        private int legIndex;
        private int nextDirectionIndex;
        private int alertLevel;
        private double alertEntryDistance;
        private int combinedDirectionIndex;
        private int offRouteTicks;

        static Navigator()
        {
            setAlertDistanceInMeters((int)Consts.MeasuremnetMethod.METRIC_SYSTEM);
            setMeasurmentSystemCodes((int)Consts.MeasuremnetMethod.METRIC_SYSTEM);
        }

        public Navigator(DataManager dataManager)
        {
            this.dataManager = dataManager;
            setAlertDistanceInMeters(dataManager.userSettings.MeasurmentMethod);
            setMeasurmentSystemCodes(dataManager.userSettings.MeasurmentMethod);
            resetRouteSpecificParams();
        }

        /// <summary>
        /// Metric: 2 km, 1 km, 500 m, 200 m and 50 m. Imperial: 2 miles, 1 mile, half a mile,
        /// 1000 feet and 200 feet. The last alert lies at the smallest spoken distance.
        /// </summary>
        public static void setAlertDistanceInMeters(int measurementMethod)
        {
            if (measurementMethod == (int)Consts.MeasuremnetMethod.IMPERIAL_SYSTEM)
            {
                THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE = 3219;
                THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE = 1609;
                TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN = 805;
                ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN = 305;
                LAST_ALERT_DIST_FROM_TURN = 61;
            }
            else
            {
                THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE = 2000;
                THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE = 1000;
                TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN = 500;
                ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN = 200;
                LAST_ALERT_DIST_FROM_TURN = 50;
            }
        }

        /// <summary>
        /// The distance prompts matching setAlertDistanceInMeters.
        /// </summary>
        public static void setMeasurmentSystemCodes(int measurementMethod)
        {
            if (measurementMethod == (int)Consts.MeasuremnetMethod.IMPERIAL_SYSTEM)
            {
                code_three_before_last_alert_dist_from_turn_first_chance = (int)Narrator.Code.code_2_mile;
                code_three_before_last_alert_dist_from_turn_second_chance = (int)Narrator.Code.code_1_mile;
                code_two_before_last_alert_dist_from_turn = (int)Narrator.Code.code_half_mile;
                code_one_before_last_alert_dist_from_turn = (int)Narrator.Code.code_1000_feet;
            }
            else
            {
                code_three_before_last_alert_dist_from_turn_first_chance = (int)Narrator.Code.code_2_kilometers;
                code_three_before_last_alert_dist_from_turn_second_chance = (int)Narrator.Code.code_1_kilometer;
                code_two_before_last_alert_dist_from_turn = (int)Narrator.Code.code_500_meters;
                code_one_before_last_alert_dist_from_turn = (int)Narrator.Code.code_200_meters;
            }
        }

        /// <summary>
        /// Starts guidance along DataManager's current route. A new route is greeted; a
        /// recalculated one continues silently.
        /// </summary>
        public void start(bool isNewRoute)
        {
            lock (sync)
            {
                resetRouteSpecificParams();
                loadRoute(dataManager.routeDirectInstructions);
                paused = false;
            }
            LNTimer.getInstance().addTaskAndVerify(this, TICK_IN_MILLIS, -1);
            if (isNewRoute)
            {
                say(new int[] { (int)Narrator.Code.code_good_journey });
            }
        }

        /// <summary>
        /// Ends guidance and forgets the route.
        /// </summary>
        public void stop()
        {
            lock (sync)
            {
                paused = true;
                resetRouteSpecificParams();
            }
        }

        /// <summary>
        /// Stops following the driver until continueRunning.
        /// </summary>
        public void pause()
        {
            setPaused();
        }

        /// <summary>
        /// Marks guidance as paused.
        /// </summary>
        public void setPaused()
        {
            paused = true;
        }

        /// <summary>
        /// Follows the driver again. The driver may have moved on meanwhile, so the whole route
        /// is searched for the next position.
        /// </summary>
        public void continueRunning()
        {
            lock (sync)
            {
                legIndex = -1;
                offRouteTicks = 0;
                paused = false;
            }
        }

        public bool isPaused()
        {
            return paused;
        }

        /// <summary>
        /// Forgets the route and the progress on it, until the next start.
        /// </summary>
        public void resetRouteSpecificParams()
        {
            lock (sync)
            {
                routeCoords = null;
                directions = null;
                directionCoordIndex = null;
                distanceFromStart = null;
                legIndex = -1;
                nextDirectionIndex = -1;
                alertLevel = ALERT_NONE;
                alertEntryDistance = 0;
                combinedDirectionIndex = -1;
                offRouteTicks = 0;
            }
        }

        /// <summary>
        /// Puts the driver at crd instead of the GPS position until resetJitterCooord.
        /// </summary>
        public void jitterDriverPositionInNavigation(Coord crd)
        {
            jitterCoord = new Coord(crd);
        }

        public Coord getJitterCooord()
        {
            return jitterCoord;
        }

        public void resetJitterCooord()
        {
            jitterCoord = null;
        }

        /// <summary>
        /// One guidance step. The listener is called after the lock is released, because it
        /// marshals to the UI thread.
        /// </summary>
        public void timerTaskTick()
        {
            bool directionChanged = false;
            DrivingDirection current = null;
            DrivingDirection next = null;
            int remainingToTurn = 0;
            int remainingTime = 0;
            int remainingToDestination = 0;
            int[] narration = null;
            bool arrived = false;
            bool offRoute = false;

            lock (sync)
            {
                if (paused || routeCoords == null)
                {
                    return;
                }
                LocationRecord record = dataManager.getGpsLocationRecord();
                Coord driver = jitterCoord;
                if (driver == null)
                {
                    LNLocationProvider.GpsStatuses status = dataManager.getGpsStatus();
                    if ((status != LNLocationProvider.GpsStatuses.GPS_OK && status != LNLocationProvider.GpsStatuses.GPS_DEMO_OK) || record.coord == null)
                    {
                        return;
                    }
                    driver = record.coord;
                }

                LegData leg = matchLeg(driver, record == null ? -1.0 : record.azimuth);
                if (leg.getDistanceToDriverInMeters() > OFF_ROUTE_DISTANCE_IN_METERS)
                {
                    offRouteTicks++;
                    if (offRouteTicks < OFF_ROUTE_TICKS)
                    {
                        return;
                    }
                    offRoute = true;
                    resetRouteSpecificParams();
                }
                else
                {
                    offRouteTicks = 0;
                    legIndex = leg.getIndex();
                    double position = positionOnRoute(leg);

                    int n = 0;
                    while (n < directions.Length && directionCoordIndex[n] <= legIndex)
                    {
                        n++;
                    }
                    current = directions[Math.Max(n - 1, 0)];
                    next = n < directions.Length ? directions[n] : null;

                    double toDestination = distanceFromStart[routeCoords.Length - 1] - position;
                    double toTurn = next != null ? distanceFromStart[directionCoordIndex[n]] - position : toDestination;
                    if (n != nextDirectionIndex)
                    {
                        directionChanged = true;
                        nextDirectionIndex = n;
                        alertLevel = (n == combinedDirectionIndex) ? ALERT_ONE_BEFORE_LAST : ALERT_NONE;
                        alertEntryDistance = toTurn;
                    }
                    remainingToTurn = (int)toTurn;
                    remainingToDestination = (int)toDestination;
                    remainingTime = timeToDestination(position);
                    if (next != null)
                    {
                        narration = turnAlert(n, toTurn);
                    }
                    if (n >= directions.Length - 1 && toDestination <= LAST_ALERT_DIST_FROM_TURN)
                    {
                        arrived = true;
                        resetRouteSpecificParams();
                    }
                }
            }

            if (offRoute)
            {
                say(new int[] { (int)Narrator.Code.code_calculating_new_route });
                dataManager.calculatingNewRoute();
                return;
            }
            if (directionChanged)
            {
                dataManager.drivingDirectionChanged(current, next);
            }
            dataManager.remainingTimeAndDistanceChanged(remainingToTurn, remainingTime, remainingToDestination);
            if (narration != null)
            {
                say(narration);
            }
            if (arrived)
            {
                dataManager.routeEnded();
            }
        }

        /// <summary>
        /// Takes the route coordinates and driving directions; a route without both is not
        /// driven.
        /// </summary>
        private void loadRoute(DirectionsItem route)
        {
            if (route == null)
            {
                return;
            }
            Coord[] coords = route.getRouteCoordinates();
            DrivingDirection[] dirs = route.getNonformattedDirections();
            if (coords == null || coords.Length < 2 || dirs == null || dirs.Length == 0)
            {
                return;
            }
            distanceFromStart = new double[coords.Length];
            for (int i = 1; i < coords.Length; i++)
            {
                distanceFromStart[i] = distanceFromStart[i - 1] + coords[i - 1].distance(coords[i]);
            }
            directionCoordIndex = new int[dirs.Length];
            for (int i = 0; i < dirs.Length; i++)
            {
                directionCoordIndex[i] = Math.Min(Math.Max(dirs[i].getFromCoordIndex(), 0), coords.Length - 1);
            }
            directions = dirs;
            routeCoords = coords;
        }

        /// <summary>
        /// The leg the driver is most likely on: from the leg before the last match up to
        /// LEGS_SEARCHED_AHEAD legs after it, or the whole route when there is no match yet.
        /// </summary>
        private LegData matchLeg(Coord driver, double azimuth)
        {
            int lastLeg = routeCoords.Length - 2;
            int first = Math.Max(legIndex - 1, 0);
            int last = legIndex < 0 ? lastLeg : Math.Min(legIndex + LEGS_SEARCHED_AHEAD, lastLeg);
            routeLegs.reInit(azimuth, driver);
            for (int i = first; i <= last; i++)
            {
                routeLegs.addLeg(routeCoords[i], routeCoords[i + 1], i);
            }
            return routeLegs.getDriverLeg();
        }

        /// <summary>
        /// Metres driven along the route: the driver's foot point on the leg, kept within the
        /// leg's ends.
        /// </summary>
        private double positionOnRoute(LegData leg)
        {
            Coord legStart = routeCoords[legIndex];
            Coord legEnd = routeCoords[legIndex + 1];
            double legLength = distanceFromStart[legIndex + 1] - distanceFromStart[legIndex];
            // The foot point carries no zone; it lies in the leg's zone.
            Coord foot = new Coord(leg.getCrossPointCoord());
            foot.SetZoneEarthHalf(legStart.GetZoneEarthHalf());
            double toLegEnd;
            if (foot.distance(legStart) > legLength)
            {
                toLegEnd = 0;
            }
            else
            {
                toLegEnd = Math.Min(foot.distance(legEnd), legLength);
            }
            return distanceFromStart[legIndex + 1] - toLegEnd;
        }

        /// <summary>
        /// Seconds left: each driving direction's estimated time for the part of its stretch (up
        /// to the next direction, the last one up to the destination) still ahead.
        /// </summary>
        private int timeToDestination(double position)
        {
            double seconds = 0;
            for (int i = 0; i < directions.Length; i++)
            {
                double stretchStart = distanceFromStart[directionCoordIndex[i]];
                double stretchEnd = (i + 1 < directions.Length) ? distanceFromStart[directionCoordIndex[i + 1]] : distanceFromStart[routeCoords.Length - 1];
                double ahead = stretchEnd - Math.Max(position, stretchStart);
                if (stretchEnd > stretchStart && ahead > 0)
                {
                    seconds += directions[i].getEstimatedTimeInSeconds() * Math.Min(ahead / (stretchEnd - stretchStart), 1.0);
                }
            }
            return (int)seconds;
        }

        /// <summary>
        /// The alert due for the next turn at this distance, or null. Each alert is spoken once,
        /// nearer alerts replace farther ones, and an alert is due only if its distance was still
        /// ahead when this turn became the next one. A continue is not announced. When the turn
        /// after is close behind, the last alert announces both, and the second keeps only its own
        /// last alert.
        /// </summary>
        private int[] turnAlert(int n, double toTurn)
        {
            DrivingDirection next = directions[n];
            if (next.isAContinue())
            {
                return null;
            }
            int level;
            int alertDistance;
            if (toTurn <= LAST_ALERT_DIST_FROM_TURN)
            {
                level = ALERT_LAST;
                alertDistance = LAST_ALERT_DIST_FROM_TURN;
            }
            else if (toTurn <= ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN && ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN < alertEntryDistance)
            {
                level = ALERT_ONE_BEFORE_LAST;
                alertDistance = ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN;
            }
            else if (toTurn <= TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN && TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN < alertEntryDistance)
            {
                level = ALERT_TWO_BEFORE_LAST;
                alertDistance = TWO_BEFORE_LAST_ALERT_DIST_FROM_TURN;
            }
            else if (toTurn <= THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE && THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE < alertEntryDistance)
            {
                level = ALERT_THREE_BEFORE_LAST;
                alertDistance = THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_SECOND_CHANCE;
            }
            else if (toTurn <= THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE && THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE < alertEntryDistance)
            {
                level = ALERT_THREE_BEFORE_LAST;
                alertDistance = THREE_BEFORE_LAST_ALERT_DIST_FROM_TURN_FIRST_CHANCE;
            }
            else
            {
                return null;
            }
            if (level <= alertLevel)
            {
                return null;
            }
            alertLevel = level;

            if (level == ALERT_LAST && n + 1 < directions.Length)
            {
                DrivingDirection following = directions[n + 1];
                double gap = distanceFromStart[directionCoordIndex[n + 1]] - distanceFromStart[directionCoordIndex[n]];
                if (!following.isAContinue() && gap <= ONE_BEFORE_LAST_ALERT_DIST_FROM_TURN)
                {
                    int[] combined = following.getCombinedNarrationSequence(next);
                    if (combined != null)
                    {
                        combinedDirectionIndex = n + 1;
                        return combined;
                    }
                }
            }
            return next.getNarrationSequence(alertDistance, false);
        }

        /// <summary>
        /// Queues voice prompts, except during a phone call.
        /// </summary>
        private void say(int[] prompts)
        {
            if (!dataManager.isPaused())
            {
                AudioManager.getInstance(dataManager).add(prompts);
            }
        }
    }
}
