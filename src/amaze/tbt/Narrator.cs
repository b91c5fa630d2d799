/*
 * Defines the numeric codes for spoken turn-by-turn navigation prompts as an enum nested in
 * Narrator. Each member has an explicit, fixed value, and the values are grouped by kind:
 * maneuvers, roundabout exits, lane and ferry instructions, status messages, distances and
 * arrival. The numbers have gaps, so anything that matches codes depends on the numbers
 * themselves, not on the order of the members.
 */
namespace com.renvavo.amaze.tbt
{
    /// <summary>
    /// Narrator contains nothing except the nested enum. It has no access modifier, so it is
    /// internal, and Narrator.Code can only be reached from within this assembly even though the
    /// enum itself is public.
    /// </summary>
    class Narrator
    {
        /// <summary>
        /// The exit codes run without a break from 19 to 28, so the code for exit n is 18 + n; for
        /// example, the 3rd exit is 18 + 3 = 21. CODE_LAST_CIRCLE_EXIT repeats 28, the value of
        /// code_xxx_take_the_10th. C# allows this, but converting 28 back to a name may return
        /// either member. A member added without a value takes the previous member's value plus
        /// one.
        /// </summary>
        public enum Code
        {
            // Good journey
            code_good_journey                               = 1,
            // xxx turn right
            code_xxx_turn_right                             = 3,
            // xxx turn left
            code_xxx_turn_left                              = 5,

            // turn right slight
            code_xxx_make_a_slight_right_turn               = 10,
            // turn left slight
            code_xxx_make_a_slight_left_turn                = 11,

            // turn right large
            code_xxx_make_a_sharp_right_turn                = 12,
            // turn left large
            code_xxx_make_a_sharp_left_turn                 = 13,

            // 1st exit
            code_xxx_take_the_1st_exit                      = 19,
            // 2nd exit
            code_xxx_take_the_2nd_exit                      = 20,
            // 3rd exit
            code_xxx_take_the_3rd_exit                      = 21,
            // 4th exit
            code_xxx_take_the_4th_exit                      = 22,
            // 5th exit
            code_xxx_take_the_5th_exit                      = 23,
            // 6th exit
            code_xxx_take_the_6th_exit                      = 24,
            // 7th exit
            code_xxx_take_the_7th_exit                      = 25,
            // 8th exit
            code_xxx_take_the_8th_exit                      = 26,
            // 9th exit
            code_xxx_take_the_9th_exit                      = 27,
            // 10th exit
            code_xxx_take_the_10th                          = 28,
            // Круги
            // На круговой развязке
            code_at_the_circle                              = 133,
            // Последний код для кругового перекрестка
            CODE_LAST_CIRCLE_EXIT                           = 28,
            
            /// <summary>
            /// The right and left versions of keep, exit and turn are two apart, with right first:
            /// 30/32, 34/36, and 3/5 above. The slight and sharp turn pairs are only one apart, at
            /// 10/11 and 12/13.
            /// </summary>
            code_xxx_keep_right                             = 30,
            code_xxx_keep_left                              = 32,
            code_xxx_right_exit                             = 34,
            code_xxx_left_exit                              = 36,
            code_xxx_u_turn                                 = 41,
            /// <summary>
            /// Boarding and leaving a ferry follow the same two-apart pattern as the lane codes, at
            /// 44 and 46.
            /// </summary>
            code_xxx_borad_ferry                            = 44,
            code_xxx_leave_ferry                            = 46,
            // Продолжить движение
            code_continue                                   = 47,
            /// <summary>
            /// From here to 71 the codes are status messages that are not tied to a maneuver.
            /// Numbers in the gaps, such as 50, 51 and 65, have no member.
            /// </summary>
            code_crossing_states                            = 48,
            code_calculating_new_route                      = 49,
            code_traffic_announcement_arrived               = 52,
            code_xxx_speed_trap_ahead                       = 53,
            code_sms                                        = 64,
            code_gps_reception_error                        = 66,
            code_download_new_version                       = 70,
            code_pay_attention_for_next_turn                = 71,

            // 50  meters
            code_50_meters                                  = 72,
            // 100 meters
            code_100_meters                                 = 73,
            // 200 meters
            code_200_meters                                 = 74,
            // 300 meters
            code_300_meters                                 = 75,
            // 400 meters
            code_400_meters                                 = 76,
            // 500 meters
            code_500_meters                                 = 77,
            // 1  km
            code_1_kilometer                                = 78,
            // 2  km
            code_2_kilometers                               = 79,
            // 3  km
            code_3_kilometers                               = 80,
            // 200 feets
            code_200_feet                                   = 81,
            // 300 feets
            code_300_feet                                   = 82,
            // 500 feets
            code_500_feet                                   = 83,
            // 1000 feets
            code_1000_feet                                  = 84,
            // 1/4 mile
            code_quarter_mile                               = 85,
            // 1/2 mile
            code_half_mile                                  = 86,
            // 1 mile
            code_1_mile                                     = 87,
            // 2 mile
            code_2_mile                                     = 88,
            // xxx-ом
            code_xxx_arrival                                = 89,
            // Пункт назначения
            code_arrived                                    = 90,
            // пункт назначения справа
            code_destination_at_right                       = 91,
            // пункт назначения слева
            code_destination_at_left                        = 92,

            // расчет маршрута, учитывая пробки
            code_calculating_new_route_according_to_rtti   = 135,

            /// <summary>
            /// This is the largest value in Code and pairs with code_xxx_speed_trap_ahead (53).
            /// Because the codes are sparse, 150 is not the number of members.
            /// </summary>
            code_speed_trap_is_passed_now                   = 150,
        }
    }
}
