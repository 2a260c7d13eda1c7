using System.Drawing;
using System.Linq;
using AlnoVel.Core.Visualization;
using Newtonsoft.Json;

namespace AlnoVel.Core.V2
{
    /// <summary>
    /// Wind Speed
    /// </summary>
    public class WindSpeed : IAnalysis
    {
        /// <summary>
        /// Input wind speed in meter per second.
        /// </summary>
        [JsonProperty("wind-speed")] public double Speed { get; set; } = 15;

        /// <summary>
        /// Input wind Direction in degree.
        /// </summary>
        [JsonProperty("wind-direction")]
        public double Direction { get; set; } = 180;

        /// <inheritdoc />
        [JsonProperty("analysis-type")]
        public string AnalysisType => "wind-speed";

        /// <summary>
        /// Stays null until GetResult runs, so GetLegend must only be called afterwards.
        /// </summary>
        [JsonIgnore] internal BaseVisualConfiguration VisualConfiguration { get; private set; }

        /// <inheritdoc />
        public AnalysisResult GetResult(ClientApp client, string responseData)
        {
            // The visual configuration is looked up before the grid is parsed, so the colours and
            // steps match this analysis type.
            VisualConfiguration = AnalysisVisualizationSettings.GetVisualizationSettings(client, this);
            var result = JsonConvert.DeserializeObject<double?[][]>(responseData);
            return new AnalysisResult(result, VisualConfiguration);
        }

        /// <inheritdoc />
        public ILegend GetLegend()
        {
            // Create new color data
            var resultColors = Utility.Helpers.ColorSubdivision(
                    VisualConfiguration.Colors.Select(hues => (hues[0], hues[1], hues[2])).ToList(),
                    VisualConfiguration.Colors.Length * VisualConfiguration.LegendSubdivisionFactor)
                .Select(c => Color.FromArgb(c.Item1, c.Item2, c.Item3)).ToArray();

            // Get data bounds
            var lowerBound = double.Parse(VisualConfiguration.Steps[0], System.Globalization.CultureInfo.InvariantCulture);
            // Steps[0] and Steps[1] hold the numeric lower and upper bounds as strings;
            var upperBound = double.Parse(VisualConfiguration.Steps[1], System.Globalization.CultureInfo.InvariantCulture);
            // The final true is the only difference from WindComfort's legend.
            return new ContinuousLegend(resultColors, lowerBound, upperBound, true);
        }
    }
}
