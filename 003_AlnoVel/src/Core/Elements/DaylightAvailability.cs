/*
 * Daylight-availability analysis configured by a time frame. The frame is serialized as timeFrame,
 * so it counts toward equality, and PreExecution turns it into month and hour stamps without
 * fetching weather data. Results are numerical.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AlnoVel.Core;
using AlnoVel.Core.Services;
using AlnoVel.Core.Settings;
using Speckle.DoubleNumerics;

namespace AlnoVel.Core.Elements
{
    public class DaylightAvailability : BaseAnalysis
    {
        public const string DefaultDisplayName = "Daylight Availability";

        [JsonProperty("type")]
        public override string Type => "daylight-availability";

        [JsonProperty("timeFrame")]
        public TimeFrame TimeFrame { get; set; }

        [JsonIgnore]
        public override ResultType ResultType => ResultType.Numerical;

        /// <summary>
        /// Json.NET calls this constructor and then fills in the properties, so a stored
        /// displayName replaces the default set here.
        /// </summary>
        [JsonConstructor]
        public DaylightAvailability()
        {
            DisplayName = DefaultDisplayName;
        }

        public override Dictionary<string, object> GetDisplayParameters()
        {
            // The month and hour filters are derived from the same TimeFrame that is sent as
            // stamps.
            var month = TimeFrame.ExtractMonthFilter();
            var hours = TimeFrame.ExtractHourBlockFilter();
            return new Dictionary<string, object>
            {
                { "Month", month },
                { "Hours", hours },
                { "Type", Type }
            };
        }
    }
}
