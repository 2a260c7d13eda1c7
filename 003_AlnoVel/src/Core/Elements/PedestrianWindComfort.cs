/*
 * Pedestrian wind comfort analysis configured by a comfort criteria and a time frame. Both are
 * serialized and so count toward equality. PreExecution also sends the criteria as a bare
 * criteria-type string and uses the frame to fetch wind speed and direction. Results are
 * categorical, unlike the numerical subtypes.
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
    public class PedestrianWindComfort : BaseAnalysis
    {
        public const string DefaultDisplayName = "Pedestrian Wind Comfort";

        [JsonProperty("type")]
        public override string Type => "pedestrian-wind-comfort";

        [JsonProperty("criteria")]
        public WindComfortCriteria Criteria { get; set; }

        [JsonProperty("timeFrame")]
        public TimeFrame TimeFrame { get; set; }

        [JsonIgnore]
        public override ResultType ResultType => ResultType.Categorical;

        /// <summary>
        /// Json.NET calls this constructor and then fills in the properties, so stored criteria,
        /// timeFrame and displayName replace the defaults.
        /// </summary>
        [JsonConstructor]
        public PedestrianWindComfort()
        {
            DisplayName = DefaultDisplayName;
        }

        /// <summary>
        /// Sets the criteria after the parameterless constructor has set the default display name;
        /// TimeFrame stays null until it is assigned.
        /// </summary>
        public PedestrianWindComfort(WindComfortCriteria criteria) : this()
        {
            Criteria = criteria;
        }

        public override Dictionary<string, object> GetDisplayParameters()
        {
            // Shows a season filter instead of a month filter, together with the hour block and
            // the criteria.
            var season = TimeFrame.ExtractSeasonFilter();
            var hours = TimeFrame.ExtractHourBlockFilter();
            return new Dictionary<string, object>
            {
                { "Season", season },
                { "Hours", hours },
                { "Criteria", Criteria },
                { "Type", Type }
            };
        }
    }
}
