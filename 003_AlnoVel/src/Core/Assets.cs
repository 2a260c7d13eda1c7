/*
 * Loads icon bitmaps that are embedded as manifest resources in the assembly containing this
 * class. GetImage takes a NamedAssets value, looks up its file name in namedAssetMap, builds the
 * full resource name and decodes the resource stream into a new Bitmap. Every enum value needs a
 * key in the map, because the lookup uses the dictionary indexer and throws KeyNotFoundException
 * for a missing key.
 */
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace AlnoVel.Core;

public static class Assets
{

    /// <summary>
    /// Defines a list of available named assets that can be loaded from the Assets class.
    /// </summary>
    public enum NamedAssets
    {
        LoginIcon24,
        AboutIcon24,
        AlnoVelIcon24,
        AlnoVelIcon32,
        ProjectIcon24,
        UpdateProjectIcon24,
        RunSimulationIcon24,
        ResultsIcon24,
        SnapshotIcon24,
        ConstructGroundMaterials24,
        DeconstructGroundMaterials24,
        AnalysisFrame24,
        WindSpeedIcon24,
        WindComfortIcon24,
        PedestrianWindComfortIcon24,
        ColdStressIcon24,
        HeatStressIcon24,
        ThermalComfortIcon24,
        ThermalComfortStatisticsIcon24,
        /// <summary>
        /// These four values have no size suffix in their names, but namedAssetMap still maps each
        /// of them to a 24x24 file.
        /// </summary>
        DirectSunHours,
        DaylightAvailability,
        SolarRadiation,
        SkyViewFactor,
        Param_PlantIcon24,
        PlantIcon24,
        ExplodeIcon24,
    }

    /// <summary>
    /// Get an image from the embedded asset resources.
    /// </summary>
    public static Bitmap GetImage(NamedAssets namedAsset)
    {
        Bitmap image = null;
        // The assembly is taken from typeof(Assets), so resources always come from the assembly
        // that defines this class, whichever assembly calls GetImage.
        Assembly assembly = typeof(Assets).GetTypeInfo().Assembly;
        // Manifest resource names are built from the assembly name, the resource folder and the
        // file name. For example, LoginIcon24 becomes "<assembly
        // name>.Resources.Icon-Login-24x24.png".
        string resource = assembly.GetName().Name + ".Resources." + namedAssetMap[namedAsset];

        // GetManifestResourceStream returns null when no resource has the built name. The using
        // block disposes the stream as soon as the Bitmap has been constructed.
        using (Stream stream = assembly.GetManifestResourceStream(resource))
        {
            image = new Bitmap(stream);
        }

        return image;
    }

    /// <summary>
    /// Some file names differ from their enum names. For example, ProjectIcon24 maps to
    /// Icon-NewProject, DirectSunHours to Icon-SunlightHours and PedestrianWindComfortIcon24 to
    /// Icon-AnnualWindComfort.
    /// </summary>
    static Dictionary<NamedAssets, string> namedAssetMap =
        new Dictionary<NamedAssets, string>()
        {
            { NamedAssets.LoginIcon24, "Icon-Login-24x24.png" },
            { NamedAssets.AboutIcon24, "Icon-About-24x24.png" },
            { NamedAssets.AlnoVelIcon24, "Icon-AlnoVel-24x24.png" },
            { NamedAssets.AlnoVelIcon32, "Icon-AlnoVel-32x32.png" },
            { NamedAssets.ProjectIcon24, "Icon-NewProject-24x24.png" },
            { NamedAssets.UpdateProjectIcon24, "Icon-UpdateProject-24x24.png" },
            { NamedAssets.RunSimulationIcon24, "Icon-RunSimulation-24x24.png" },
            { NamedAssets.ResultsIcon24, "Icon-DisplayResults-24x24.png" },
            { NamedAssets.SnapshotIcon24, "Icon-CreateSnapshot-24x24.png" },
            { NamedAssets.ExplodeIcon24, "Icon-Explode-24x24.png" },
            { NamedAssets.PlantIcon24, "Icon-Plant-24x24.png" },
            { NamedAssets.Param_PlantIcon24, "Icon-Param_Plant-24x24.png" },
            { NamedAssets.ConstructGroundMaterials24, "Icon-ConstructGroundMaterials-24x24.png" },
            { NamedAssets.DeconstructGroundMaterials24, "Icon-DeconstructGroundMaterials-24x24.png" },
            { NamedAssets.AnalysisFrame24, "Icon-AnalysisFrame-24x24.png" },
            { NamedAssets.WindSpeedIcon24, "Icon-WindSpeed-24x24.png" },
            { NamedAssets.WindComfortIcon24, "Icon-WindComfort-24x24.png" },
            { NamedAssets.PedestrianWindComfortIcon24, "Icon-AnnualWindComfort-24x24.png" },
            { NamedAssets.ColdStressIcon24, "Icon-ColdStress-24x24.png" },
            { NamedAssets.HeatStressIcon24, "Icon-HeatStress-24x24.png" },
            { NamedAssets.ThermalComfortIcon24, "Icon-ThermalComfort-24x24.png" },
            { NamedAssets.ThermalComfortStatisticsIcon24, "Icon-ThermalComfortStatistics-24x24.png" },
            { NamedAssets.DaylightAvailability, "Icon-DaylightAvailability-24x24.png" },
            { NamedAssets.DirectSunHours, "Icon-SunlightHours-24x24.png" },
            { NamedAssets.SolarRadiation, "Icon-SolarRadiation-24x24.png" },
            { NamedAssets.SkyViewFactor, "Icon-SkyViewFactor-24x24.png" },
        };
}
