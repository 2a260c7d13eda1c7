/*
 * Sky view factor analysis with no settings. Only its type tag survives into the equality string,
 * so any two instances compare equal, and PreExecution adds no type-specific fields. The tag
 * sky-view-factors is plural and matches its KnownSubType registration.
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
    public class SkyViewFactor : BaseAnalysis
    {
        public const string DefaultDisplayName = "Sky View Factors";

        [JsonProperty("type")]
        public override string Type => "sky-view-factors";

        [JsonIgnore]
        public override ResultType ResultType => ResultType.Numerical;

        /// <summary>
        /// Json.NET calls this constructor and then fills in the properties, so a stored
        /// displayName replaces this default.
        /// </summary>
        [JsonConstructor]
        public SkyViewFactor()
        {
            DisplayName = DefaultDisplayName;
        }

        public override Dictionary<string, object> GetDisplayParameters()
        {
            return new Dictionary<string, object>
            {
                { "Type", Type }
            };
        }
    }
}
