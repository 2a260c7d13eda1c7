/*
 * Declares an analysis kind whose only member of its own is a fixed type tag.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core.Analysis
{
    public class OutdoorThermalComfort : BaseAnalysis, ILimited
    {
        #region Constructors
        [JsonConstructor]
        public OutdoorThermalComfort() { }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Every instance serializes this same constant under the "analysis-type" key.
        /// </summary>
        [JsonProperty("analysis-type")]
        public override string Type => "outdoor-thermal-comfort";
        #endregion Properties
    }
}
