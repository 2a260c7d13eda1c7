using System.Drawing;
using System.Linq;
using AlnoVel.Core.Visualization;
using Newtonsoft.Json;

namespace AlnoVel.Core.V2
{
    /// <summary>
    /// Annual Wind Comfort
    /// </summary>
    public class AnnualWindComfort : IAnalysis
    {
        /// <summary>
        /// Comfort Criteria.
        /// </summary>
        [JsonProperty("criteria")]
        public WindComfortCriteria Criteria { get; set; }

        /// <summary>
        /// Number of directions that should be used.
        /// </summary>
        [JsonProperty("top")]
        public WindComfortDirections Directions { get; set; } = WindComfortDirections.Eight;

        /// <inheritdoc />
        [JsonProperty("analysis-type")]
        public string AnalysisType => "annual-wind-comfort";

        /// <summary>
        /// Stays null until GetResult runs, so GetLegend must only be called afterwards.
        /// </summary>
        [JsonIgnore] internal BaseVisualConfiguration VisualConfiguration { get; private set; }

        /// <inheritdoc />
        public AnalysisResult GetResult(ClientApp client, string responseData)
        {
            // The cells are category labels, so AnalysisResult takes the discrete path, like the
            // legend.
            VisualConfiguration = AnalysisVisualizationSettings.GetVisualizationSettings(client, this);
            var result = JsonConvert.DeserializeObject<string[][]>(responseData);
            return new AnalysisResult(result, VisualConfiguration);
        }

        /// <inheritdoc />
        public ILegend GetLegend()
        {
            // The colour count is the palette length times the legend factor; 5 colours with a
            // factor of 2 give 10 legend entries.
            var resultColors = Utility.Helpers.ColorSubdivision(
                    VisualConfiguration.Colors.Select(hues => (hues[0], hues[1], hues[2])).ToList(),
                    VisualConfiguration.Colors.Length * VisualConfiguration.LegendSubdivisionFactor)
                .Select(c => Color.FromArgb(c.Item1, c.Item2, c.Item3)).ToArray();
            // Here Steps are category labels rather than bounds, so they are passed through
            // unparsed.
            return new DiscreteLegend(resultColors, VisualConfiguration.Steps);
        }
    }
}
