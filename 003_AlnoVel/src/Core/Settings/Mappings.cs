using System;
using System.Collections.Generic;

namespace AlnoVel.Core.Settings
{
    /// <summary>
    /// Lookup tables that turn filter names and enum values into criteria, directions and half-open
    /// ranges. Every range is (start, end) with the end excluded, so (6, 10) covers hours 6 to 9
    /// and (1, 13) covers months 1 to 12.
    /// </summary>
    public static class Mappings
    {
        /// <summary>
        /// This maps a string to wind comfort criteria
        /// </summary>
        public static Dictionary<string, WindComfortCriteria> WindComfortCriteriaMap = new Dictionary<string, WindComfortCriteria>()
        {
            {"lawson-lddc", WindComfortCriteria.LawsonLDDC },
            {"lawson-1970", WindComfortCriteria.GeneralLawson },
            {"lawson-2001", WindComfortCriteria.Lawson2001 },
            {"davenport", WindComfortCriteria.Davenport },
            {"nen-8100-comfort", WindComfortCriteria.NEN8100Comfort },
            {"nen-8100-safety", WindComfortCriteria.NEN8100Safety }
        };

        /// <summary>
        /// This maps a string to thermal comfort criteria
        /// </summary>
        public static Dictionary<string, ThermalComfortType> ThermalComfortTypeMap = new Dictionary<string, ThermalComfortType>()
        {
            {"thermal-comfort", ThermalComfortType.ThermalComfort },
            {"cold-stress", ThermalComfortType.ColdStress },
            {"heat-stress", ThermalComfortType.HeatStress },
        };

        /// <summary>
        /// This maps an int to one of the valid direction filters
        /// </summary>
        public static Dictionary<int, DirectionFilter> DirectionFilterMap = new Dictionary<int, DirectionFilter>()
        {
            {4, DirectionFilter.Four },
            {8, DirectionFilter.Eight },
            {16, DirectionFilter.Sixteen }
        };

        /// <summary>
        /// This maps the HourBlockFilter to its range of hours
        /// </summary>
        public static Dictionary<HourBlockFilter, (int StartTime, int EndTime)> HoursOfTheDayMap = new Dictionary<HourBlockFilter, (int StartTime, int EndTime)>()
        {
            { HourBlockFilter.AllHours, (1, 25) },
            { HourBlockFilter.Morning, (6, 10)},
            { HourBlockFilter.Noon, (10, 14)},
            { HourBlockFilter.Afternoon, (14, 18)},
            { HourBlockFilter.Evening, (18, 22)},
        };

        /// <summary>
        /// A Northern Hemisphere year goes from December start to December stop, so it's month Range is from the beginning of December to the start of this natural year.
        /// </summary>
        public static Dictionary<SeasonFilter, (int StartTime, int EndTime)> NorthenSeasonsMap = new Dictionary<SeasonFilter, (int StartTime, int EndTime)>()
        {
            { SeasonFilter.Annual, (1, 13) },
            { SeasonFilter.Winter, (12, 3)},
            { SeasonFilter.Spring, (3, 6)},
            { SeasonFilter.Summer, (6, 9)},
            { SeasonFilter.Autumn, (9, 12)},
        };

        /// <summary>
        /// A Southern Hemisphere year is inverted and thus has to adjust the initial range
        /// </summary>
        public static Dictionary<SeasonFilter, (int StartTime, int EndTime)> SouthernSeasonsMap = new Dictionary<SeasonFilter, (int StartTime, int EndTime)>()
        {
            { SeasonFilter.Annual, (1, 13) },
            { SeasonFilter.Winter, (6, 9)},
            { SeasonFilter.Spring, (9, 12)},
            { SeasonFilter.Summer, (12, 3)},
            { SeasonFilter.Autumn, (3, 6)},
        };

        /// <summary>
        /// A simple one is the month ranges, a "January" filter is between the first day of January, and the first day of February
        /// </summary>
        public static Dictionary<MonthFilter, (int StartTime, int EndTime)> MonthRangeMap = new Dictionary<MonthFilter, (int StartTime, int EndTime)>()
        {
            { MonthFilter.January, (1, 1+1) },
            { MonthFilter.February, (2, 2+1) },
            { MonthFilter.March, (3, 3+1) },
            { MonthFilter.April, (4, 4+1) },
            { MonthFilter.May, (5, 5+1) },
            { MonthFilter.June, (6, 6+1) },
            { MonthFilter.July, (7, 7+1) },
            { MonthFilter.August, (8, 8+1) },
            { MonthFilter.September, (9, 9+1) },
            { MonthFilter.October, (10, 10+1) },
            { MonthFilter.November, (11, 11+1) },
            { MonthFilter.December, (12, 12+1) },
            { MonthFilter.AllYear, (1, 13) },
        };
    }
}
