using AlnoVel.Core.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace AlnoVel.Core
{

  public class SimulationResult
  {
    [JsonProperty("result")]
    private string _rawResult { get; set; }
  }

  /// <summary>
  /// This is what we expect back from the MELREZA web service.
  /// </summary>
  public class AnalysisResponse
  {
    public class MELREZA_Result
    {

      /// <summary>
      /// ResponseAPI Name
      /// </summary>
      public string Name { get; internal set; }

      /// <summary>
      /// ResponseAPI Id
      /// </summary>
      public Guid Id { get; internal set; }

      /// <summary>
      /// Informs if analysis ended successfully
      /// </summary>
      public bool Success { get; internal set; }

      /// <summary>
      /// Layout size in mm
      /// </summary>
      public double[] Size { get; internal set; }

      /// <summary>
      /// Image grid cell size in mm
      /// </summary>
      public double[] CellSize { get; internal set; }

      /// <summary>
      /// Array of result numbers normally used as wind speed coefficients
      /// Representing an image grid where starting from the bottom left
      /// it goes row by row to the top right.
      /// </summary>
      public double?[] Values { get; internal set; }

      /// <summary>
      /// List of colours matched to result values, computed when the gradient is applied to the result.
      /// Should match result values order.
      /// </summary>
      public Color[] Colors { get; internal set; }

      /// <summary>
      /// Extra analysis results for each result grid cell - Only used in special situations
      /// such as Fluid Flow results where in the cells we have velocity directions and not a
      /// single number.
      /// </summary>
      public double[][][] Directions { get; internal set; }

    }

    public class MELREZA_Error
    {

      /// <summary>
      /// Error message
      /// </summary>
      public string Message { get; internal set; }

      /// <summary>
      /// Error code ID
      /// </summary>
      public int ErrorCode { get; internal set; }

    }

    public MELREZA_Result Result { get; internal set; }

    public MELREZA_Error Error { get; internal set; }

    /// <summary>
    /// Both parts are created up front so parsers can assign fields without null checks; Error
    /// stays empty on success.
    /// </summary>
    private AnalysisResponse()
    {
      // Initialise analysisResult
      Result = new MELREZA_Result();
      Error = new MELREZA_Error();
    }

		/// <summary>
		/// Version 1 Parser
		/// </summary>
		/// <param name="jsonData"></param>
    public AnalysisResponse(string jsonData) : this()
    {
      // Throws if the JSON is malformed or if name, id, succeeded or results are absent.
      JObject jsonObject = JObject.Parse(jsonData);

      // Load Result Name
      Result.Name = jsonObject["name"].ToObject<string>();

			// Load Id
			Result.Id = jsonObject["id"].ToObject<Guid>();

			// Load success
			Result.Success = jsonObject["succeeded"].ToObject<bool>();

			// -----------------
			// Load Result Sizes
			// -----------------
			Result.Size = jsonObject["results"]["size"].ToObject<double[]>();
			Result.CellSize = jsonObject["results"]["cell-size"].ToObject<double[]>();

			// -----------------
			// Load Error Message or Success Content
			// -----------------
			if (Result.Success)
      {
				// Read resulting values of cells
				Result.Values = jsonObject["results"]["values"].ToObject<double?[]>();

				// Compute our own colours
				LoadColors();
			}
			else
			{
				// Error fields are read only for failed analyses, and a failed response must
				// contain an "error" object with code and message.
				Error.ErrorCode = jsonObject["error"]["code"].ToObject<int>();
				Error.Message = jsonObject["error"]["message"].ToObject<string>();
			}
    }
    
    /// <summary>
    /// Version 2 Parser
    /// </summary>
    /// <param name="jsonData"></param>
    public static AnalysisResponse CreateFromV2(string jsonData)
    {
      AnalysisResponse analysisResponse = new AnalysisResponse();
      JObject jsonObject = JObject.Parse(jsonData);
      
      // Only payloads with a "result" key are parsed; any other JSON yields a response with empty
      // Result fields, Success false and Values null.
      if (jsonObject.ContainsKey("result"))
      {
        // Legacy format

        analysisResponse.Result.Name = "Deprecated Analysis Output";

        // The legacy payload carries no id, so a fresh one is generated on every parse.
        analysisResponse.Result.Id = Guid.NewGuid();

        analysisResponse.Result.Success = true;

        // Legacy results carry no sizes, so a 512 x 512 layout with 1 x 1 cells is assumed.
        analysisResponse.Result.CellSize = new double[2] { 1, 1 };

        analysisResponse.Result.Size = new double[2] { 512, 512 };

        // Read result values of cells
        var resultValuesAsBase64 = jsonObject.GetValue("result").ToString();

        var unCompressedResults = string.Empty;

        // The async unzip is run on a thread-pool task and blocked on, so a constructor-style
        // static method can return a fully loaded response.
        Task.Run(async () =>
        {
          unCompressedResults = await Helpers.UnzipAndDecodeFromBase64(resultValuesAsBase64);

        }).GetAwaiter().GetResult();

        var jToken = JToken.Parse(unCompressedResults);

        var outList = new List<double?>();

        // Each top-level token is read as one row of nullable doubles and rows are appended in
        // order; a token that cannot convert is skipped, so the flattened array can be shorter
        // than the grid.
        foreach (var item in jToken)
        {
          try
          {
            var row = item.ToObject<double?[]>();

            var importedValues = row.ToList();

            outList.AddRange(importedValues);
          }
          catch
          { }
        }

        analysisResponse.Result.Values = outList.ToArray();

        // Compute our own colours
        analysisResponse.LoadColors();
      }
      
      return analysisResponse;
		}

    /// <summary>
    /// Requires Values to be set; a null Values throws here. Colors always has the same length and
    /// order as Values.
    /// </summary>
    internal void LoadColors()
    {
      // Initialise statistics
      Result.Colors = new Color[Result.Values.Length];

			// Setup the gradient
			var defaultGradientHex = new List<string>() { "#384690", "#38AEAD", "#69AD38", "#69AD38", "#C2863E", "#F00000" };

      // Values map onto the gradient over the range 0 to 15.
      GradientMap gradientMap = new GradientMap(defaultGradientHex, 0, 15);

			// Create colouring method for wind speeds
			for (int i = 0; i < Result.Colors.Length; i++)
			{
				// Null or NaN values are coloured as 0, so missing cells take the lowest gradient
				// colour instead of throwing on the cast below.
				var val = Result.Values[i] is double d && double.IsNaN(d) == false ? Result.Values[i] : 0;

				Result.Colors[i] = gradientMap.GetColor((double)val);
			}

    }

  }

	[Obsolete("Use BaseVisualConfiguration instead.")]
	public class VisualConfigurationModel
	{
		[JsonProperty("steps")]
		public float[] Steps { get; set; }

		[JsonProperty("resultSubdivisionFactor")]
		public int ResultSubdivisionFactor { get; set; }
	}
}
