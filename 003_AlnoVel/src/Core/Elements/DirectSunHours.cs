/*
 * Direct-sun-hours analysis configured by a time frame. The frame is serialized as timeFrame, so
 * it counts toward equality, and PreExecution sends it only as month and hour stamps, without a
 * weather fetch. Results are numerical.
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
    public class DirectSunHours : BaseAnalysis
    {
        public const string DefaultDisplayName = "Direct Sun Hours";

        [JsonProperty("type")]
        public override string Type => "direct-sun-hours";

        [JsonProperty("timeFrame")]
        public TimeFrame TimeFrame { get; set; }

        [JsonIgnore]
        public override ResultType ResultType => ResultType.Numerical;

        /// <summary>
        /// Json.NET calls this constructor and then fills in the properties, so a stored
        /// displayName replaces this default.
        /// </summary>
        [JsonConstructor]
        public DirectSunHours()
        {
            DisplayName = DefaultDisplayName;
        }
   
        public override Dictionary<string, object> GetDisplayParameters()
        {
            // The filters are read from TimeFrame, which PreExecution also sends as month and hour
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
