using Newtonsoft.Json;

namespace AlnoVel.Core.Analysis
{
    /// <summary>
    /// The outdoor thermal comfort analysis; its Type key is registered in JsonSubtypes on
    /// BaseAnalysis.
    /// </summary>
    public class UTCI : BaseAnalysis, ILimited
    {
        [JsonProperty("analysis_period")]
        public (int Start, int End) AnalysisPeriod { get; set; } = (1, 12);

        [JsonConstructor]
        public UTCI() : base() { }

        [JsonProperty("analysis-type")]
        public override string Type => "outdoor-thermal-comfort";
    }
}
