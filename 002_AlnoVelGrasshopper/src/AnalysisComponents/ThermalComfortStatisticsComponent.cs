/*
 * Builds a thermal comfort statistics analysis of a chosen subtype for one season and hour block,
 * and emits it on the Analysis output. Each solve ensures value lists on the Subtype, Season and
 * Hours inputs and checks for a loaded project. It resolves the subtype string through
 * ThermalComfortTypeMap and parses season and hours to enums. AllHours is rejected; otherwise the
 * project's hemisphere turns the season into a time frame through TimeFrame.BySeason, and the
 * resolved type goes to the analysis constructor.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Extensions;
using AlnoVel.Core.Settings;
using AlnoVel.Grasshopper.Extensions;
using Rhino.Geometry;
using static AlnoVel.Core.Assets;


namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class ThermalComfortStatisticsComponent : GH_Component
    {
        public override Guid ComponentGuid => new Guid("758035F0-A160-4185-BBE3-3D98CE594F6D");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => GetImage(NamedAssets.ThermalComfortStatisticsIcon24);

        ThermalComfortType ComponentMode { get; set; }

        public ThermalComfortStatisticsComponent() : base("ThermalComfortStatistics", "ctThermalComfortStatistics", "", "climatetools.example", "02 Elements") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, $"Thermal Comfort Statistics");
            // The default subtype must be a key of ThermalComfortTypeMap, or the solve stops with
            // the invalid-subtype error. Hours defaults to Morning so that an unconnected input
            // passes the AllHours rejection.
            pManager.AddTextParameter("Subtype", "T", "Type of statistics to analyze.", GH_ParamAccess.item, "thermal-comfort");
            pManager.AddTextParameter("Season", "S", "Season to filter.", GH_ParamAccess.item, SeasonFilter.AllSeasons.ToString());
            pManager.AddTextParameter("Hours", "H", "Hour of the analysis.", GH_ParamAccess.item, HourBlockFilter.Morning.ToString());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The three lists are ensured before the project check, so they are placed even with
            // no project loaded.
            EnsureSubTypeValueList();
            EnsureSeasonsValueList();
            EnsureHoursValueList();

            if (GrasshopperClient.Instance.ActiveProject is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Project not loaded.");
                return;
            }

            string name = string.Empty;
            string subType = string.Empty;
            string seasonCriteria = string.Empty;
            string hoursCriteria = string.Empty;
            if (!DA.GetData(0, ref name)) return;
            if (!DA.GetData(1, ref subType)) return;
            if (!DA.GetData(2, ref seasonCriteria)) return;
            if (!DA.GetData(3, ref hoursCriteria)) return;

            // The subtype is resolved by map key. A list built from an older map keeps offering
            // stale keys until it is deleted, because lists are only rebuilt when missing.
            if (!Core.Settings.Mappings.ThermalComfortTypeMap.TryGetValue(subType, out ThermalComfortType type))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid SubType selected. Delete the Value List component to refresh.");
                return;
            }

            HemisphereFilter hemisphere = GrasshopperClient.Instance.ActiveProject.Hemisphere;
            // Both parses are case-sensitive and throw on text that is not an exact member name,
            // rather than adding a runtime message.
            SeasonFilter seasonFilter = (SeasonFilter)Enum.Parse(typeof(SeasonFilter), seasonCriteria);
            HourBlockFilter hourBlockFilter = (HourBlockFilter)Enum.Parse(typeof(HourBlockFilter), hoursCriteria);

            // The rejection follows parsing, so only a correctly spelled AllHours reaches it. The
            // output then stays empty.
            if (hourBlockFilter == HourBlockFilter.AllHours)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Thermal Comfort Statistics does not support AllHours. Select a specific hour block (Morning, Noon, Afternoon, or Evening).");
                return;
            }

            // With the defaults this is BySeason(project hemisphere, AllSeasons, Morning), so the
            // same season can map to different time frames per hemisphere.
            TimeFrame ctTimeFrame = TimeFrame.BySeason(hemisphere, seasonFilter, hourBlockFilter);
            ThermalComfortStatistics analysis = new ThermalComfortStatistics(type);
            analysis.DisplayName = name;
            analysis.TimeFrame = ctTimeFrame;

            DA.SetData(0, analysis);
        }

        /// <summary>
        /// Picks an icon for the given subtype and applies it through SetIconOverride. Each listed
        /// case picks the same asset, and any other value keeps the current Icon.
        /// </summary>
        void SetDynamicIcon(ThermalComfortType subtype)
        {
            var icon = this.Icon;
            switch (subtype)
            {
                case ThermalComfortType.Mean:
                    icon = GetImage(NamedAssets.ThermalComfortStatisticsIcon24);
                    break;
                case ThermalComfortType.Min:
                    icon = GetImage(NamedAssets.ThermalComfortStatisticsIcon24);
                    break;
                case ThermalComfortType.Max:
                    icon = GetImage(NamedAssets.ThermalComfortStatisticsIcon24);
                    break;
            }
            SetIconOverride(icon);
        }

        /// <summary>
        /// Input 1 gets a subtype list only when its source is not already a valid value list.
        /// </summary>
        private void EnsureSubTypeValueList()
        {
            int inputIndex = 1;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Statistics", "Stats", "Type of Statistics to analyze.", xOffset: 100f, yOffset: 33f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Labels come from the enum value and values from the map key, the string
                // SolveInstance resolves. If two keys map to the same type, Add throws on the
                // repeated label.
                foreach (KeyValuePair<string, ThermalComfortType> pair in Core.Settings.Mappings.ThermalComfortTypeMap)
                    dict.Add(pair.Value.ToString(), pair.Key);
                valueList.Update(dict);

                // Expiring the list from a callback scheduled 5 ms ahead defers its recompute to
                // the next solution, which then delivers its selection here.
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }
        private void EnsureSeasonsValueList()
        {
            int inputIndex = 2;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Season", "Season", "Season to filter.", xOffset: 62f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // With no project loaded, the null-conditional yields null rather than South, so
                // the northern seasons are listed.
                if (GrasshopperClient.Instance.ActiveProject?.Hemisphere is HemisphereFilter.South)
                {
                    foreach (SeasonFilter item in Core.Settings.Mappings.SouthernSeasonsMap.Keys)
                        dict.Add(item.ToString(), item.ToString());
                }
                else
                {
                    foreach (SeasonFilter item in Core.Settings.Mappings.NorthenSeasonsMap.Keys)
                        dict.Add(item.ToString(), item.ToString());
                }
                valueList.Update(dict);

                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }
        private void EnsureHoursValueList()
        {
            int inputIndex = 3;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Hours", "Hours", "Hours of the day.", xOffset: 70f, yOffset: 33f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Undefined, AllHours and CustomRange are left out, which matches the runtime rejection
                // of AllHours.
                foreach (HourBlockFilter item in EnumExtensions.GetValuesExcept(new HourBlockFilter[] { HourBlockFilter.Undefined, HourBlockFilter.AllHours, HourBlockFilter.CustomRange }))
                    dict.Add(item.ToString(), item.ToString());

                valueList.Update(dict);
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }
    }
}
