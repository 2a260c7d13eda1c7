using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Settings;
using AlnoVel.Core.Visualization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AlnoVel.Core.Elements
{
    /// <summary>
    /// Result objects are generated from analysis and are returned directly to Grasshopper.
    /// In the API they are analogous to the Simulation Request.
    /// </summary>
    public class AnalysisResult
    {
        /// <summary>
        /// The UUID of the analysis request
        /// </summary>
        [JsonProperty("uuid")]
        public Guid UUID { get; set; } = Guid.Empty;

        /// <summary>
        /// The name of the client used to run the analysis.
        /// </summary>
        [JsonProperty("client")]
        public string Client { get; set; } = string.Empty;

        /// <summary>
        /// The ID of the project the analysis belongs to
        /// </summary>
        [JsonProperty("project-id")]
        public Guid ProjectId { get; set; } = Guid.Empty;

        /// <summary>
        /// The last time the analysis was run
        /// </summary>
        [JsonProperty("lastRun")]
        public DateTime LastRun { get; set; } = DateTime.MinValue;

        /// <summary>
        /// KPIs for the Analysis containing warnings
        /// </summary>
        [JsonProperty("kpi")]
        public Dictionary<string, double> KPI { get; private set; } = new Dictionary<string, double>();

        /// <summary>
        /// KPIs for the full Analysis explored
        /// </summary>
        [JsonProperty("fullAreaKpi")]
        public Dictionary<string, double> TotalKPI { get; private set; } = new Dictionary<string, double>();

        /// <summary>
        /// The Response Body is the actual text payload in Base64 encoding/Gzip format.
        /// </summary>
        [JsonProperty("result")]
        internal string ResponseBody { get; set; } = string.Empty;

        /// <summary>
        /// Legend end labels read from the "minLegend" and "maxLegend" fields; they stay null when
        /// the payload omits them.
        /// </summary>
        [JsonProperty("minLegend")]
        public string MinLegend { get; set; }
        
        [JsonProperty("maxLegend")]
        public string MaxLegend { get; set; }

        #region Computed Properties

        /// <summary>
        /// Is this the result of a valid analysis run?
        /// </summary>
        [JsonIgnore]
        public bool HasValues => !string.IsNullOrEmpty(ResponseBody);

        /// <summary>
        /// Set from the analysis during Initialize; the default only shows when an instance was
        /// deserialized but never initialized.
        /// </summary>
        [JsonIgnore]
        public string DisplayName { get; private set; } = "Untitled Analysis";

        [JsonIgnore]
        public string AnalysisType { get; private set; } = "Unknown Analysis Type";

        /// <summary>
        /// This is the resultant color matrix that can be visuallized. This color matrix
        /// is clipped to n divisions of the Active Client's VisualConfiguration 
        /// </summary>
        [JsonIgnore]
        public Color[,] ColorMatrix { get; internal set; }

        /// <summary>
        /// If this analysis has a numeric result, this represents the numeric values of the
        /// result from the request.
        /// </summary>
        [JsonIgnore]
        public double?[][] NumericMatrix { get; private set; }

        /// <summary>
        /// If this analysis has an Categorical result, here are the values expressed that way
        /// </summary>
        [JsonIgnore]
        public string[][] CategoricalMatrix { get; private set; }

        /// <summary>
        /// The solid legend colors of this Simulation Result.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Color> LegendColors { get; private set; }

        /// <summary>
        /// The base image data of this Simulation Result.
        /// </summary>
        [JsonIgnore]
        public Bitmap ResultBitmap { get; private set; }

        /// <summary>
        /// This can be set during render, or if the HasValues == false, during
        /// a no result render. Bitmaps as created are cached to temp by default.
        /// </summary>
        [JsonIgnore]
        private string resultBitmapFilePath = string.Empty;

        /// <summary>
        /// Reading this path renders and caches a bitmap on first access when none exists, so a
        /// getter call can write a temp file.
        /// </summary>
        [JsonIgnore]
        public string ResultBitmapPath
        {
            get
            {
                // GetBitmap with its default cache argument sets both ResultBitmap and
                // resultBitmapFilePath, so later reads return the same file.
                if (ResultBitmap == null)
                    GetBitmap();

                return resultBitmapFilePath;
            }
        }

        [JsonIgnore]
        internal BaseVisualConfiguration VisualConfiguration { get; set; }
        [JsonIgnore]
        public ResultType ResultType { get; private set; }



        /// <summary>
        /// This is the size of the result matrix. All resultant matrices are converted into
        /// a ColorMatrix.
        /// </summary>
        [JsonIgnore]
        public Point Size { get; private set; }
        #endregion

        /// <summary>
        /// Instances are only built through Create, which deserializes and then runs Initialize.
        /// </summary>
        private AnalysisResult() { }

        public override string ToString()
        {
            if(!HasValues)
                return AnalysisType + "<" + DisplayName + "> has no simulation result";

            return AnalysisType + "<" + DisplayName + "> Result Object";
        }

        /// <summary>
        /// Extracts the data from the response into a readible string
        /// </summary>
        private string ExtractResultData()
        {
            string result = string.Empty;
            // The async decode is run on the thread pool and blocked on, so a caller with a
            // synchronization context does not deadlock on its own continuation.
            if (HasValues)
                Task.Run(async () => result = await DataCompression.UnzipAndDecodeFromBase64(ResponseBody, true)).GetAwaiter().GetResult();
            else
                throw new InvalidOperationException("No result data available.");

            return result;
        }

        /// <summary>
        /// Populates the Categorical and Numeric Matrices.
        /// </summary>
        private void PopulateDataMatrix(string result)
        {
            switch (ResultType)
            {
                case ResultType.Numerical:
                    NumericMatrix = JsonConvert.DeserializeObject<double?[][]>(result);
                    // Size is taken from the first row only, so rows are assumed to share that
                    // length; an empty outer array throws here.
                    Size = new Point(NumericMatrix.Length, NumericMatrix[0].Length);
                    break;
                case ResultType.Categorical:
                    CategoricalMatrix = JsonConvert.DeserializeObject<string[][]>(result);
                    Size = new Point(CategoricalMatrix.Length, CategoricalMatrix[0].Length);
                    break;
                default:
                    throw new NotImplementedException($"ResultType {ResultType} is not implemented.");
            }
        }

        /// <summary>
        /// This is the method that fills out the ColorMatrix from Categorical or Numerical data
        /// tables.
        /// </summary>
        private AnalysisResult Initialize(BaseAnalysis analysis)
        {
            // Populate Visual Settings
            VisualConfiguration = VisualizationSettings.GetVisualizationSettings(BaseClient.ActiveClient, analysis);
            // These must be set before ExtractResultData and PopulateDataMatrix, which branch on
            // ResultType and need the decoded body.
            ResultType = analysis.ResultType;
            DisplayName = analysis.DisplayName;
            AnalysisType = analysis.Type;
            // A result that has not been run yet has no data, and its bitmap is the placeholder.
            if (HasValues)
            {
                PopulateDataMatrix(ExtractResultData());
                // Order matters: the colour matrix needs Size and the data matrices, and the bitmap
                // below needs the colour matrix.
                PopulateColorMatrix();
            }
            
            // Ensure bitmaps are up to date
            ResultBitmap = GetBitmap();
            return this;
        }

        /// <summary>
        /// Sets the legend color so that any transparency is solid
        /// </summary>
        private void SetLegendColors(IEnumerable<Color> colors)
        {
            var resultList = new List<Color>();

            foreach(var c in colors)
            {
                // Rebuilding from R, G and B only gives alpha 255, so a half-transparent palette
                // entry becomes solid in the legend.
                resultList.Add(Color.FromArgb(c.R, c.G, c.B));
            }

            LegendColors = resultList;
        }

        /// <summary>
        /// Factory Method - For creating Analysis Result objects from requests.
        /// </summary>
        /// <param name="analysis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        internal static AnalysisResult Create(BaseAnalysis analysis, string result)
        {
            return JsonConvert.DeserializeObject<AnalysisResult>(result)
                .Initialize(analysis);
        }

        /// <summary>
        /// This method will fill out a result Color Matrix appropriately, with a default ColorMatrix
        /// setting logic for Numerical and Categorical results depending on the properties of the
        /// analysis result type.
        /// 
        /// This is where most of the work is done
        /// </summary>
        private void PopulateColorMatrix()
        {
            // numerical data
            this.ColorMatrix = new Color[Size.X, Size.Y];
            var colors = VisualConfiguration.Colors;

            // Build the subdivisions for result colors
            var resultColors = Imaging.ColorSubdivision(colors.ToList(), VisualConfiguration.Colors.Length * VisualConfiguration.ResultSubdivisionFactor);
            var legendColors = Imaging.ColorSubdivision(colors.ToList(), VisualConfiguration.Colors.Length * VisualConfiguration.LegendSubdivisionFactor);

            SetLegendColors(legendColors);

            switch (ResultType)
            {
                case ResultType.Numerical:
                    ProcessNumericData(resultColors, legendColors);
                    break;
                case ResultType.Categorical:
                    ProcessCategoricalData(resultColors, legendColors);
                    break;
            };
        }

        /// <summary>
        /// Reads the minimum and maximum from the Steps property of the visual configuration, widened
        /// to the range of the numeric results.
        /// </summary>
        /// <returns></returns>
        private (double, double) ExtractNumericStepValues()
        {
            // Starting at MaxValue and MinValue lets the first non-null value replace both when no
            // Steps are configured.
            var minResult = double.MaxValue;
            var maxResult = double.MinValue;
            if(VisualConfiguration.Steps != null)
            {
                // Steps[0] and Steps[1] are parsed as the configured lower and upper bounds; data
                // outside them widens the range, it never narrows it.
                minResult = double.Parse(VisualConfiguration.Steps[0], System.Globalization.CultureInfo.InvariantCulture);
                maxResult = double.Parse(VisualConfiguration.Steps[1], System.Globalization.CultureInfo.InvariantCulture);
            }

            for (int x = 0; x < Size.X; x++)
            {
                for (int y = 0; y < Size.Y; y++)
                {
                    var val = NumericMatrix[x][y];
                    if (val != null)
                    {
                        var value = val.Value;
                        // Widen the range to include the value
                        if (value < minResult)
                            minResult = value;

                        if (value > maxResult)
                            maxResult = value;
                    }
                }
            }
            return (minResult, maxResult);
        }

        /// <summary>
        /// If the analysis is numerical, this bins or interpolates the values and sets the Color Matrix appropriately.
        /// </summary>
        /// <param name="resultColors">A set of colors the size of VisualConfiguration.Steps</param>
        /// <param name="legendColors">usually the same colors as the resultColors. However, wind comfort uses this
        /// to create a thicker legend scale.</param>
        private void ProcessNumericData(IEnumerable<Color> resultColors, IEnumerable<Color> legendColors)
        {
            // Any ColorInterpolation value other than "binned" selects linear interpolation.
            var doBinning = VisualConfiguration.ColorInterpolation == "binned";
            var (minResult, maxResult) = ExtractNumericStepValues();
            
            var resultCount = resultColors.Count();
            // for each result, if we're point sampling (or otherwise creating point data)
            for (int x = 0; x < Size.X; x++)
            {
                for (int y = 0; y < Size.Y; y++)
                {
                    try
                    {
                        // Null cells are skipped and keep the default Color, which is transparent
                        // black.
                        if (NumericMatrix[x][y].HasValue)
                        {

                            var cellValue = NumericMatrix[x][y].GetValueOrDefault();
                            if (doBinning)
                            {
                                // With min 0, max 10 and 20 colours, a value of 5 falls near the
                                // middle bin; the returned index picks the colour directly.
                                var bin = Imaging.Binning(cellValue, minResult, maxResult, resultCount);
                                ColorMatrix[x, y] = resultColors.ElementAt(bin);
                            }
                            else
                            {
                                ColorMatrix[x, y] = Imaging.LinearInterpolation(cellValue, minResult, maxResult, resultColors.ToArray());
                            }
                        }
                    }
                    catch(Exception)
                    {
                        // fail silently
                    }

                }
            }
        }

        /// <summary>
        /// If the analysis is categorical, this takes the Steps and sets the Color Matrix appropriately.
        /// </summary>
        /// <param name="resultColors">A set of colors the size of VisualConfiguration.Steps</param>
        /// <param name="legendColors">usually the same colors as the resultColors. However, wind comfort uses this
        /// to create a thicker legend scale.</param>
        /// <exception cref="InvalidOperationException">You can only bin discrete data</exception>
        private void ProcessCategoricalData(IEnumerable<Color> resultColors, IEnumerable<Color> legendColors)
        {
            // Create dictionary mapping steps to colors
            var stepToColorMap = new Dictionary<string, Color>();
            // Steps needs at least as many entries as there are result colours, and duplicate step
            // names throw on Add.
            for(int i = 0; i < resultColors.Count(); i++)
                stepToColorMap.Add(VisualConfiguration.Steps[i], resultColors.ElementAt(i));
                
            // Categorical results cannot be interpolated, so this rejects any other interpolation
            // mode before the grid is filled.
            if(VisualConfiguration.ColorInterpolation != "binned")
                throw new InvalidOperationException("Discrete data can only be binned.");
            
            // for each result, if we're point sampling (or otherwise creating point data)
            for (int x = 0; x < Size.X; x++)
            {
                for (int y = 0; y < Size.Y; y++)
                {
                    var categoryValue = CategoricalMatrix[x][y];
                    // Empty or null cells fall back to the first step's colour; any category not
                    // in Steps throws KeyNotFoundException.
                    if (string.IsNullOrEmpty(categoryValue))
                        ColorMatrix[x, y] = stepToColorMap[VisualConfiguration.Steps[0]];
                    else
                        ColorMatrix[x, y] = stepToColorMap[categoryValue];
                }
            }

        }

        /// <summary>
        /// This method takes the data stored in either the categorical or numeric array
        /// and then outputs an image. The image can be drawn onto a target, or it can be
        /// used as a direct overlay depending.
        /// </summary>
        /// <param name="cache">Cache to a temporary file?</param>
        /// <returns></returns>
        public Bitmap GetBitmap(bool cache = true)
        {
            Bitmap result = null;

            // Datamatrix is set (Categorical, numeric, etc)
            if (HasValues)
            {
                // Size.X counts the matrix rows and Size.Y its columns, so the image is Size.Y wide
                // and Size.X high.
                using (var bitmap = result = new Bitmap(Size.Y, Size.X))
                {
                    var count = 0;
                    for (int x = 0; x < Size.Y; x++)
                    {
                        for (int y = 0; y < Size.X; y++)
                        {
                            // ColorMatrix is indexed [row, column] with y first, and rows are
                            // written bottom-up (Size.X - 1 - y), so row 0 ends up at the bottom of
                            // the image.
                            var pixel = (Color?)ColorMatrix[y, x];
                            if (pixel == null)
                                pixel = Color.Transparent;

                            result.SetPixel(x, Size.X - 1 - y, pixel.Value);
                            count++;
                        }
                    }
                    // The bitmap in the using block is disposed on exit, so a clone is returned;
                    // result is reassigned to that clone.
                    result = (Bitmap)result.Clone();

                }
            }
            else
            {
                // With no result data, a 512 by 512 transparent image with a red border stands in
                // for the result.
                result = new Bitmap(512, 512);
                using (var g = Graphics.FromImage(result))
                {
                    g.Clear(Color.Transparent);
                    using (var penBrush = new Pen(Color.Red, 10f))
                    {
                        g.DrawRectangle(penBrush, 1, 1, result.Width - 2, result.Height - 2);
                    }
                }
            }

            if (cache)
            {
                // Each cached call makes a new temp file; earlier files are not removed here.
                resultBitmapFilePath = Path.GetTempFileName();
                result.Save(resultBitmapFilePath);
                // A separate clone is kept so the caller may dispose the returned bitmap without
                // affecting ResultBitmap.
                ResultBitmap = (Bitmap)result.Clone();
            }

            return result;
        }
    }
}
