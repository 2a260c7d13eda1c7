/*
 * Turns compressed analysis results into colour grids for display. A result JSON object carries
 * its data as a Base64 zip in a "result" property, and PreProcessResultData unpacks that into a
 * JSON array of string rows. Each public method then looks every cell up in a label-to-colour
 * table, treating empty cells as transparent. Annual wind comfort picks its table by criteria
 * category, while general wind comfort uses a fixed table of numeric labels.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using AlnoVel.Core.Analysis;

namespace AlnoVel.Core.Utility
{
    public class Visualization
    {
        /// <summary>
        /// Each table maps a class label to a colour, with "X" kept for cells without data and
        /// mapped to transparent. A grid label missing from the selected table makes the lookup
        /// throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, Color> LawsonLDDC_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 185, 255)},
            {"C", Color.FromArgb(0, 255, 255)},
            {"D", Color.FromArgb(0, 255, 0)},
            {"E", Color.FromArgb(255, 185, 0)},
            {"S", Color.FromArgb(255, 0, 0)},
        };
        private static Dictionary<string, Color> Lawson1970_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 255, 255)},
            {"C", Color.FromArgb(0, 255, 0)},
            {"D", Color.FromArgb(255, 255, 0)},
            {"E", Color.FromArgb(255, 0, 0)},
        };

        /// <summary>
        /// Unlike the other tables, this one has two S labels, S15 and S20, so its grids must use
        /// those rather than a plain S.
        /// </summary>
        private static Dictionary<string, Color> Lawson2001_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 185, 255)},
            {"C", Color.FromArgb(0, 255, 255)},
            {"D", Color.FromArgb(0, 255, 0)},
            {"E", Color.FromArgb(255, 255, 0)},
            {"S15", Color.FromArgb(255, 185, 0)},
            {"S20", Color.FromArgb(255, 0, 0)},
        };

        private static Dictionary<string, Color> Davenport_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 185, 255)},
            {"C", Color.FromArgb(0, 255, 255)},
            {"D", Color.FromArgb(0, 255, 0)},
            {"E", Color.FromArgb(255, 185, 0)},
            {"S", Color.FromArgb(255, 0, 0)},
        };

        private static Dictionary<string, Color> NEN8100Comfort_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 255, 255)},
            {"C", Color.FromArgb(0, 255, 0)},
            {"D", Color.FromArgb(255, 255, 0)},
            {"E", Color.FromArgb(255, 0, 0)},
        };

        private static Dictionary<string, Color> NEN8100Safety_ColorMap = new Dictionary<string, Color>
        {
            {"X", Color.Transparent},
            {"A", Color.FromArgb(0, 0, 255)},
            {"B", Color.FromArgb(0, 255, 0)},
            {"C", Color.FromArgb(255, 0, 0)},
        };

        /// <summary>
        /// A category without its own case falls back to the LawsonLDDC table instead of failing.
        /// </summary>
        private static Dictionary<string, Color> GetAssociatedColorMap(WindComfortCriteriaCategory category)
        {
            switch (category)
            {
                case WindComfortCriteriaCategory.LawsonLDDC:
                    return LawsonLDDC_ColorMap;
                case WindComfortCriteriaCategory.Lawson1970:
                    return Lawson1970_ColorMap;
                case WindComfortCriteriaCategory.Lawson2001:
                    return Lawson2001_ColorMap;
                case WindComfortCriteriaCategory.Davenport:
                    return Davenport_ColorMap;
                case WindComfortCriteriaCategory.NEN8100Comfort:
                    return NEN8100Comfort_ColorMap;
                case WindComfortCriteriaCategory.NEN8100Safety:
                    return NEN8100Safety_ColorMap;
            }
            return LawsonLDDC_ColorMap;
        }

        /// <summary>
        /// Expects a JSON object whose "result" property is a string. If the property is missing,
        /// GetValue returns null and the ToObject call throws. The string is decoded without adding
        /// Base64 padding, so it must already be padded.
        /// </summary>
        private static async Task<string> PreProcessResultData(string jsonData)
        {
            JObject jsonObject = JObject.Parse(jsonData);
            var resultString = jsonObject.GetValue("result").ToObject<string>();
            return await Helpers.UnzipAndDecodeFromBase64(resultString);
        }

        /// <summary>
        /// Produces a size × size grid where outputColors[i, j] comes from row i, column j of the
        /// decoded label grid, keeping its orientation. The decoded grid needs at least size rows
        /// and columns, or indexing throws.
        /// </summary>
        public static async Task<Color[,]> GetAnnualWindComfortColors(WindComfortCriteriaCategory category, string jsonData, int size = 512)
        {
            var colorMap = GetAssociatedColorMap(category);

            Color[,] outputColors = new Color[size, size];

            var json = await PreProcessResultData(jsonData);
            string[][] resultMap = JsonConvert.DeserializeObject<string[][]>(json);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    string cell = resultMap[i][j];
                    // Null or empty labels become "X", which every table maps to transparent.
                    if (string.IsNullOrEmpty(cell))
                    {
                        cell = "X";
                    }
                    outputColors[i, j] = colorMap[cell];
                }
            }
            return outputColors;
        }

        /// <summary>
        /// Labels must match the keys exactly as strings: "0.4" finds a colour, but "0.40", "0" or
        /// "0.5" throws KeyNotFoundException. The table is rebuilt on every call.
        /// </summary>
        public static async Task<Color[,]> GetWindComfortColors(string jsonData, int size = 512)
        {
            Dictionary<string, Color> GeneralWindComfort_ColorMap = new Dictionary<string, Color>
            {
                {"null", Color.Transparent},
                {"0.0",  Color.FromArgb(56, 70, 114)},
                {"0.2",  Color.FromArgb(56, 174, 173)},
                {"0.4",  Color.FromArgb(105, 173, 56)},
                {"0.6",  Color.FromArgb(222, 226, 105)},
                {"0.8",  Color.FromArgb(194, 134, 62)},
                {"1.0",  Color.FromArgb(240, 0, 0)},
            };

            Color[,] outputColors = new Color[size, size];

            var json = await PreProcessResultData(jsonData);
            string[][] resultMap = JsonConvert.DeserializeObject<string[][]>(json);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    string cell = resultMap[i][j];
                    if (string.IsNullOrEmpty(cell))
                    {
                        // Here an empty cell maps to the "null" key, not "X" as in the annual
                        // tables.
                        cell = "null";
                    }
                    outputColors[i, j] = GeneralWindComfort_ColorMap[cell];
                }
            }
            return outputColors;
        }
    }
}
