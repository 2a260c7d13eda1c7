/*
 * Heat-stress analysis with no settings of its own. Only its type tag survives into the equality
 * string, so any two instances compare equal. It yields numerical results and gets no
 * type-specific payload fields in PreExecution. It is registered for deserialization but is not in
 * SupportedAnalysisTypes.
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
    public class HeatStress : BaseAnalysis
    {
        public const string DefaultDisplayName = "Heat Stress";

        [JsonProperty("type")]
        public override string Type => "heat-stress";

        [JsonIgnore]
        public override ResultType ResultType => ResultType.Numerical;

        public HeatStress()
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
