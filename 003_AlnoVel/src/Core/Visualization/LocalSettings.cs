using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlnoVel.Core.Visualization;

/// <summary>
/// Represents the ennvironment settings structure for configuring analysis settings and visual representations.
/// </summary>
public class LocalSettings
{
    /// <summary>
    /// These keys are the section names expected in each per-weather entry of the "local" map.
    /// </summary>
    [JsonProperty("heat-stress")]
    public BaseSetting HeatStress { get; set; }

    [JsonProperty("cold-stress")]
    public BaseSetting ColdStress { get; set; }

    [JsonProperty("thermal-comfort")]
    public BaseSetting ThermalComfort { get; set; }
}

/// <summary>
/// Represents the base structure for analysis settings and visual representation.
/// Can be derived to create specific analysis settings and configurations.
/// </summary>
public class BaseSetting
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("batching")]
    public bool Batching { get; set; }

    /// <summary>
    /// Holds the local overrides that VisualizationSettings merges into the shared configuration
    /// for the same analysis.
    /// </summary>
    [JsonProperty("visualConfigurations")]
    public BaseVisualConfiguration VisualConfigurations { get; set; }
}

/// <summary>
/// Serves as the base class for visual configurations.
/// It includes properties that are common to all configurations
/// and defines the structure for specific visual configurations.
/// </summary>
public class BaseVisualConfiguration
{
    [JsonProperty("steps")]
    public string[] Steps { get; set; }

    [JsonProperty("unit")]
    public string Unit { get; set; }

    [JsonProperty("info")]
    public string Info { get; set; }

    /// <summary>
    /// Gets or sets the color array as an array of RGB integer arrays for JSON serialization.
    /// </summary>
    [JsonProperty("colors")]
    private int[][] ColorsAsIntArrays
    {
        get
        {
            // Null or empty Colors serialize as null, so an override without colours is skipped
            // by Update; alpha is not written, so it is lost on a round trip.
            if (Colors == null || Colors.Length == 0)
                return null;

            int[][] rgbValues = new int[Colors.Length][];

            for (int i = 0; i < Colors.Length; i++)
            {
                var color = Colors[i];
                rgbValues[i] = new int[] { color.R, color.G, color.B };
            }

            return rgbValues;
        }
        set
        {
            // A JSON null sets Colors to an empty array rather than leaving a previous value.
            if (value == null)
            {
                this.Colors = Array.Empty<Color>();
                return;
            }

            // All entries are checked before any conversion, so a bad entry throws without
            // touching Colors.
            foreach (var colorArray in value)
            {
                if (colorArray == null || colorArray.Length < 3)
                    throw new ArgumentException("Each color array must have at least 3 elements (R, G, B).");
            }

            Color[] colors = new Color[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                int[] rgb = value[i];
                // A fourth element is alpha, stored last in the JSON but passed first to FromArgb;
                // elements beyond four are ignored. Out-of-range channels throw from FromArgb.
                if (rgb.Length >= 4)
                {
                    // ARGB format
                    colors[i] = Color.FromArgb(rgb[3], rgb[0], rgb[1], rgb[2]);
                }
                else
                {
                    // RGB format
                    colors[i] = Color.FromArgb(rgb[0], rgb[1], rgb[2]);
                }
            }

            this.Colors = colors;
        }
    }

    [JsonProperty("resultSubdivisionFactor")]
    public int ResultSubdivisionFactor { get; set; }

    [JsonProperty("barsSubdivisionFactor")]
    public int BarsSubdivisionFactor { get; set; }

    [JsonProperty("colorInterpolation")]
    public string ColorInterpolation { get; set; }

    [JsonProperty("legendSubdivisionFactor")]
    public int LegendSubdivisionFactor { get; set; }

    [JsonProperty("legendMaxHandling")]
    public string LegendMaxHandling { get; set; }

    [JsonProperty("legendMinHandling")]
    public string LegendMinHandling { get; set; }


    /// <summary>
    /// Gets or sets the color array. (Ignored during serialization; used internally.)
    /// </summary>
    [JsonIgnore]
    public Color[] Colors { get; set; }

    /// <summary>
    /// Updates the current configuration with the provided configuration's non-default property values and merges arrays appropriately.
    /// </summary>
    /// <param name="config">The source configuration with updated property values and merge arrays.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the <paramref name="config"/> parameter is null.
    /// </exception>
    public void Update(BaseVisualConfiguration config)
    {
        // Overrides only properties that config sets to non-default values; zero, false and null
        // in config leave this object's values as they are.
        if (config == null) throw new ArgumentNullException(nameof(config));

        // Convert both objects to JObject
        JsonSerializer serializer = new JsonSerializer
        {
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        // Ignoring default values keeps zero subdivision factors and empty fields in the override
        // from wiping current values.
        JObject sourceObject = JObject.FromObject(config, serializer);
        // The destination is serialized with defaults, so the merged JSON contains every property
        // and PopulateObject rewrites all of them.
        JObject destinationObject = JObject.FromObject(this);

        // Define merge settings...
        JsonMergeSettings mergeSettings = new JsonMergeSettings
        {
            MergeNullValueHandling = MergeNullValueHandling.Ignore,
            PropertyNameComparison = StringComparison.Ordinal,
            MergeArrayHandling = MergeArrayHandling.Replace
        };

        destinationObject.Merge(sourceObject, mergeSettings);

        // Writes the merged values back into this same instance, so a shared configuration object
        // is changed in place.
        JsonConvert.PopulateObject(destinationObject.ToString(), this);
    }
}

/// <summary>
/// Represents a collection of visual configurations for several analysis types.
/// </summary>
public class VisualConfigurationCollection
{
    [JsonProperty("wind-speed")]
    public WindSpeedVisualConfiguration WindSpeed { get; set; }

    [JsonProperty("wind-comfort")]
    public WindComfortVisualConfiguration WindComfort { get; set; }

    [JsonProperty("annual-wind-comfort")]
    public AnnualWindComfortVisualConfiguration AnnualWindComfort { get; set; }

    [JsonProperty("pedestrian-wind-comfort")]
    public PedestrianComfortVisualConfiguration PedestrianWindComfort { get; set; }

    [JsonProperty("heat-stress")]
    public HeatStressVisualConfiguration HeatStress { get; set; }

    [JsonProperty("cold-stress")]
    public ColdStressVisualConfiguration ColdStress { get; set; }

    [JsonProperty("thermal-comfort")]
    public ThermalComfortVisualConfiguration ThermalComfort { get; set; }

    [JsonProperty("thermal-comfort-index")]
    public ThermalComfortIndexConfiguration ThermalComfortIndex { get; set; }

    [JsonProperty("thermal-comfort-statistics")]
    public ThermalComfortStatisticsVisualConfiguration ThermalComfortStatistics { get; set; }

    [JsonProperty("daylight-availability")]
    public DaylightAvailabilityVisualConfiguration DaylightAvailability { get; set; }

    [JsonProperty("solar-radiation")]
    public SolarRadiationVisualConfiguration SolarRadiation { get; set; }

    [JsonProperty("sky-view-factors")]
    public SkyViewFactorVisualConfiguration SkyViewFactor { get; set; }

    [JsonProperty("direct-sun-hours")]
    public DirectSunHoursVisualConfiguration DirectSunHours { get; set; }
}

#region Visuals

public class WindComfortVisualConfiguration : BaseVisualConfiguration
{

}

public class PedestrianComfortVisualConfiguration : BaseVisualConfiguration
{
    [JsonProperty("lawson-1970")]
    public BaseAnnualWindComfortSubType GeneralLawson { get; set; }

    [JsonProperty("lawson-2001")]
    public BaseAnnualWindComfortSubType Lawson2001 { get; set; }

    [JsonProperty("lawson-lddc")]
    public BaseAnnualWindComfortSubType LawsonLDDC { get; set; }

    [JsonProperty("davenport")]
    public BaseAnnualWindComfortSubType Davenport { get; set; }

    [JsonProperty("nen-8100-comfort")]
    public BaseAnnualWindComfortSubType NEN8100Comfort { get; set; }

    [JsonProperty("nen-8100-safety")]
    public BaseAnnualWindComfortSubType NEN8100Safety { get; set; }

    [JsonProperty("vdi-3787")]
    public BaseAnnualWindComfortSubType VDI3787 { get; set; }
}


public class WindSpeedVisualConfiguration : BaseVisualConfiguration
{

}

public class HeatStressVisualConfiguration : BaseVisualConfiguration
{

}

public class DaylightAvailabilityVisualConfiguration : BaseVisualConfiguration
{

}

public class SolarRadiationVisualConfiguration : BaseVisualConfiguration
{

}

public class SkyViewFactorVisualConfiguration : BaseVisualConfiguration
{

}

public class DirectSunHoursVisualConfiguration : BaseVisualConfiguration
{

}

public class ColdStressVisualConfiguration : BaseVisualConfiguration
{

}

public class ThermalComfortVisualConfiguration : BaseVisualConfiguration
{

}

public class ThermalComfortIndexConfiguration : BaseVisualConfiguration
{

}

#endregion

#region Grouped

/// <summary>
/// Not a BaseVisualConfiguration itself; it only groups one configuration per Lawson criterion.
/// </summary>
public class AnnualWindComfortVisualConfiguration
{
    [JsonProperty("lawson-1970")]
    public BaseAnnualWindComfortSubType GeneralLawson { get; set; }

    [JsonProperty("lawson-2001")]
    public BaseAnnualWindComfortSubType Lawson2001 { get; set; }

    [JsonProperty("lawson-lddc")]
    public BaseAnnualWindComfortSubType LawsonLDDC { get; set; }
}

public class ThermalComfortStatisticsVisualConfiguration
{
    [JsonProperty("thermal-comfort")]
    public ThermalComfortStatisticsSubType ThermalComfort { get; set; }

    /// <summary>
    /// The property name HeatSress is used as it stands by VisualizationSettings.
    /// </summary>
    [JsonProperty("heat-stress")]
    public ThermalComfortStatisticsSubType HeatSress { get; set; }

    [JsonProperty("cold-stress")]
    public ThermalComfortStatisticsSubType ColdStress { get; set; }
}

public class BaseAnnualWindComfortSubType : BaseVisualConfiguration
{

}

public class ThermalComfortStatisticsSubType : BaseVisualConfiguration
{

}

#endregion
