using AlnoVel.Core.Elements;
using AlnoVel.Core.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlnoVel.Core.Visualization;

/// <summary>
/// Represents the general settings structure for configuring analysis settings and visual representations.
/// </summary>
public class VisualizationSettings
{
    /// <summary>
    /// Environment setting per weather ID
    /// </summary>
    [JsonProperty("local")]
    public Dictionary<string, LocalSettings> Local { get; set; }

    /// <summary>
    /// Gets or sets a collection of visual configurations for different analysis types.
    /// </summary>
    [JsonProperty("visualConfigurations")]
    public VisualConfigurationCollection VisualConfigurations { get; set; }

    /// <summary>
    /// Retrieves the visualization settings based on the specified analysis type.
    /// </summary>
    /// <param name="client">The client used to access visualization settings.</param>
    /// <param name="analysis">The type analysis for which visualization settings are required.</param>
    /// <returns>
    /// A <see cref="BaseVisualConfiguration"/> containing the visualization settings for the specified analysis type.
    /// </returns>
    /// <exception cref="Exception">
    /// Thrown when the provided <paramref name="analysis"/> is unknown or unhandled.
    /// </exception>
    public static BaseVisualConfiguration GetVisualizationSettings(BaseClient client, BaseAnalysis analysis)
    {
        // Read first for every analysis, so an active project and weather are required even for
        // types that use no local override.
        string weatherId = client.ActiveProject.Weather.Id;

        if (analysis is WindSpeed)
        {
            return client.VisualizationSettings.VisualConfigurations.WindSpeed;
        }

        if (analysis is WindComfort)
        {
            return client.VisualizationSettings.VisualConfigurations.WindComfort;
        }

        // Any criterion other than the two named falls back to the LDDC configuration.
        if (analysis is AnnualWindComfort annualWindComfort)
        {
            return annualWindComfort.Criteria switch
            {
                WindComfortCriteria.GeneralLawson => client.VisualizationSettings.VisualConfigurations.AnnualWindComfort.GeneralLawson,
                WindComfortCriteria.Lawson2001 => client.VisualizationSettings.VisualConfigurations.AnnualWindComfort.Lawson2001,
                _ => client.VisualizationSettings.VisualConfigurations.AnnualWindComfort.LawsonLDDC,
            };
        }

        if (analysis is PedestrianWindComfort pedestrianWindComfort)
        {
            // Criteria not listed, including LawsonLDDC, fall back to the LDDC configuration.
            return pedestrianWindComfort.Criteria switch
            {
                WindComfortCriteria.GeneralLawson => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.GeneralLawson,
                WindComfortCriteria.Lawson2001 => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.Lawson2001,
                WindComfortCriteria.Davenport => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.Davenport,
                WindComfortCriteria.NEN8100Comfort => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.NEN8100Comfort,
                WindComfortCriteria.NEN8100Safety => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.NEN8100Safety,
                WindComfortCriteria.VDI3787 => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.VDI3787,
                _ => client.VisualizationSettings.VisualConfigurations.PedestrianWindComfort.LawsonLDDC,
            };
        }

        // The indexer throws KeyNotFoundException when the active weather has no "local" entry.
        if (analysis is HeatStress)
        {
            // Special local visual settings
            // A copy of the shared HeatStress settings takes the override, so the shared object
            // keeps its own values for later calls and other weathers.
            var visualSettings = new HeatStressVisualConfiguration();
            visualSettings.Update(client.VisualizationSettings.VisualConfigurations.HeatStress);
            visualSettings.Update(client.VisualizationSettings.Local[weatherId].HeatStress.VisualConfigurations);

            return visualSettings;
        }

        if (analysis is ColdStress)
        {
            // Special local visual settings
            var visualSettings = new ColdStressVisualConfiguration();
            visualSettings.Update(client.VisualizationSettings.VisualConfigurations.ColdStress);
            // Same merge into a copy as for heat stress; it needs a cold-stress section for the
            // active weather.
            visualSettings.Update(client.VisualizationSettings.Local[weatherId].ColdStress.VisualConfigurations);

            return visualSettings;
        }

        if (analysis is ThermalComfort)
        {
            // Special local visual settings
            var visualSettings = new ThermalComfortVisualConfiguration();
            visualSettings.Update(client.VisualizationSettings.VisualConfigurations.ThermalComfort);
            // Same merge into a copy; it needs a thermal-comfort section for the active weather.
            visualSettings.Update(client.VisualizationSettings.Local[weatherId].ThermalComfort.VisualConfigurations);

            return visualSettings;
        }

        // Statistics use their own configurations and apply no local override.
        if (analysis is ThermalComfortStatistics thermalComfortStatistics)
        {
            BaseVisualConfiguration visualSettings = null;

            switch (thermalComfortStatistics.SubType)
            {
                case ThermalComfortType.ThermalComfort:
                    visualSettings = client.VisualizationSettings.VisualConfigurations.ThermalComfortStatistics.ThermalComfort;
                    break;

                case ThermalComfortType.ColdStress:
                    visualSettings = client.VisualizationSettings.VisualConfigurations.ThermalComfortStatistics.ColdStress;
                    break;

                case ThermalComfortType.HeatStress:
                    visualSettings = client.VisualizationSettings.VisualConfigurations.ThermalComfortStatistics.HeatSress;
                    break;

                default:
                    throw new Exception("Sub analysis type not supported.");
            }
            return visualSettings;
        }

        if (analysis is ThermalComfortIndex)
        {
            return client.VisualizationSettings.VisualConfigurations.ThermalComfortIndex;
        }

        if (analysis is DaylightAvailability)
        {
            return client.VisualizationSettings.VisualConfigurations.DaylightAvailability;
        }

        if (analysis is SolarRadiation)
        {
            return client.VisualizationSettings.VisualConfigurations.SolarRadiation;
        }

        if (analysis is SkyViewFactor)
        {
            return client.VisualizationSettings.VisualConfigurations.SkyViewFactor;
        }

        if (analysis is DirectSunHours)
        {
            return client.VisualizationSettings.VisualConfigurations.DirectSunHours;
        }

        // Reached by any analysis type not matched above.
        throw new Exception("Analysis not supported.");
    }
}
