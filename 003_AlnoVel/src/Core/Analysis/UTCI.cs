using Newtonsoft.Json;

namespace AlnoVel.Core.Analysis
{
    /// <summary>
    /// This class has no Type override, so it serializes "Unknown Type" and is not registered in
    /// JsonSubtypes.
    /// </summary>
    public class UTCI : BaseAnalysis, ILimited
    {
        [JsonProperty("analysis_period")]
        public (int Start, int End) AnalysisPeriod { get; set; } = (1, 12);

        [JsonConstructor]
        public UTCI() : base() { }
        
    }
}
