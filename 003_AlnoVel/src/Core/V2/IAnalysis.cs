using JsonSubTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AlnoVel.Core.V2 {
	/// <summary>
	/// Deserialization picks the concrete class from "analysis-type"; a new analysis needs a
	/// KnownSubType entry here with the same string as its AnalysisType.
	/// </summary>
	[JsonConverter(typeof(JsonSubtypes), "analysis-type")]
    [JsonSubtypes.KnownSubType(typeof(WindSpeed), "wind-speed")]
    [JsonSubtypes.KnownSubType(typeof(WindComfort), "wind-comfort")]
    [JsonSubtypes.KnownSubType(typeof(AnnualWindComfort), "annual-wind-comfort")]
    [JsonSubtypes.KnownSubType(typeof(HeatStress), "heat-stress")]
    [JsonSubtypes.KnownSubType(typeof(ColdStress), "cold-stress")]
    [JsonSubtypes.KnownSubType(typeof(ThermalComfort), "thermal-comfort")]

    public interface IAnalysis
    {
        /// <summary>
        /// (abstract) Analysis type.
        /// </summary>
        string AnalysisType { get; }

        /// <summary>
        /// (abstract) Get analysis result from server response.
        /// </summary>
        AnalysisResult GetResult(ClientApp client, string responseData);

        /// <summary>
        /// (abstract) Get analysis legend.
        /// </summary>
        Visualization.ILegend GetLegend();


    } 

}
