/*
 * Month, day and hour value written as JSON fields hour, month and day. Month and day default to 1
 * and hour to 0, which Project rewrites to 1 inside any timeFrame before upload.
 */
namespace AlnoVel.Core.Elements
{
    using Newtonsoft.Json;

    public class TimeDate
    {
        [JsonProperty("hour")]
        public int Hour { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; } = 1;

        [JsonProperty("day")]
        public int Day { get; set; } = 1;

        public static TimeDate Create(int month, int hour)
        {
            return new TimeDate { Month = month, Hour = hour };
        }

        public static TimeDate Create(int month, int day, int hour)
        {
            return new TimeDate { Month = month, Day = day, Hour = hour };
        }
    }
}
