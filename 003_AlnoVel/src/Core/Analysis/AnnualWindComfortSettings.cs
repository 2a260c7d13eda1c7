/*
 * Describes an annual wind comfort analysis for JSON exchange: a criteria category and a wind
 * direction count set at construction, plus one wind data slot per direction. The category is held
 * as an enum but serialized through a private string property that converts in both directions
 * with the two static helpers.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core.Analysis
{
    public class AnnualWindComfortSettings : BaseAnalysis, ILimited
    {
        [JsonConstructor]
        private AnnualWindComfortSettings()
        {
        }
        public AnnualWindComfortSettings(WindComfortCriteriaCategory criteriaCategory, WindComfortDirectionCount directionCount)
        {
            CriteriaCategory = criteriaCategory;
            DirectionCount = directionCount;
            // The array length is the enum's integer value, so the slot count follows the chosen
            // direction count.
            WindDataMatrix = new WindDataItem[(int)DirectionCount];
        }
        [JsonProperty("analysis-type")]
        public override string Type => "annual-wind-comfort";

        [JsonProperty("top")]
        public WindComfortDirectionCount DirectionCount { get; set; }

        [JsonProperty("criteria")]
        private string ComfortCriteria
        {
            get
            {
                return GetCriteriaFromEnum(CriteriaCategory);
            }
            set
            {
                CriteriaCategory = GetCategoryFromString(value);
            }
        }

        [JsonIgnore]
        public WindComfortCriteriaCategory CriteriaCategory { get; private set; }
        [JsonProperty("wind-data2")]
        public WindDataItem[] WindDataMatrix { get; private set; }

        public static string GetCriteriaFromEnum(WindComfortCriteriaCategory criteriaCategory) 
        {
            switch (criteriaCategory)
            {
                case WindComfortCriteriaCategory.Lawson1970:
                    return "lawson-1970";
                case WindComfortCriteriaCategory.Lawson2001:
                    return "lawson-2001";
                case WindComfortCriteriaCategory.LawsonLDDC:
                // LawsonLDDC and any unlisted value both map to "lawson-lddc".
                default:
                    return "lawson-lddc";
            }
        }
        public static WindComfortCriteriaCategory GetCategoryFromString(string category)
        {
            // Matching ignores case, so "Lawson-2001" gives Lawson2001, and any unrecognised
            // string falls back to LawsonLDDC.
            switch (category.ToLower())
            {
                case "lawson-1970":
                    return WindComfortCriteriaCategory.Lawson1970;
                case "lawson-2001":
                    return WindComfortCriteriaCategory.Lawson2001;
                case "lawson-lddc":
                default:
                    return WindComfortCriteriaCategory.LawsonLDDC;
            }
        }
    }
}
