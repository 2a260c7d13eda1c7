/*
 * Builds a thermal comfort index analysis for a chosen month and hour block and emits it on the
 * Analysis output. Each solve ensures the Month and Hours inputs are fed by value lists, then
 * checks for a loaded project and parses both strings to enums. It rejects AllHours before
 * building the time frame with TimeFrame.ByMonth and attaching it to a new analysis.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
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
    public class ThermalComfortIndexComponent : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => GetImage(NamedAssets.ThermalComfortIcon24);
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("32D388DC-58A2-4226-AC62-A1326116DAD7");

        public ThermalComfortIndexComponent() : base("ThermalComfortIndex", "ctThermalComfortIndex", "", "climatetools.example", "02 Elements") { }

        /// <summary>
        /// Input 1 gets every key of MonthRangeMap, built only when the input lacks a valid value
        /// list source. Each enum name serves as both label and value, so it parses directly in
        /// SolveInstance.
        /// </summary>
        private void EnsureMonthValueList()
        {
            int inputIndex = 1;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Month", "Month", "Month of the year.", xOffset: 50f, yOffset: 23f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                foreach (MonthFilter item in Core.Settings.Mappings.MonthRangeMap.Keys)
                    dict.Add(item.ToString(), item.ToString());
                valueList.Update(dict);

                // The deferred expire lets the new list recompute in the next solution rather than
                // inside this one.
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }
        private void EnsureHoursValueList()
        {
            int inputIndex = 2;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Hours", "Hours", "Hours of the day.", xOffset: 46f, yOffset: 23f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Undefined, AllHours and CustomRange are hidden from the dropdown. AllHours is still
                // rejected in SolveInstance for typed or default values.
                foreach (HourBlockFilter item in EnumExtensions.GetValuesExcept(new HourBlockFilter[] { HourBlockFilter.Undefined, HourBlockFilter.AllHours, HourBlockFilter.CustomRange }))
                    dict.Add(item.ToString(), item.ToString());

                valueList.Update(dict);
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, $"Thermal Comfort Index");
            pManager.AddTextParameter("Month", "M", "Month of the analysis.", GH_ParamAccess.item, MonthFilter.AllYear.ToString());
            // The Hours default is Morning rather than AllHours, which SolveInstance rejects, so
            // an unconnected Hours input still produces an analysis.
            pManager.AddTextParameter("Hours", "H", "Hour of the analysis.", GH_ParamAccess.item, HourBlockFilter.Morning.ToString());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Lists are created before the project check, so they exist even when no project is
            // loaded.
            EnsureMonthValueList();
            EnsureHoursValueList();

            if (GrasshopperClient.Instance.ActiveProject is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Project not loaded.");
                return;
            }

            string name = string.Empty;
            string monthCriteria = string.Empty;
            string hoursCriteria = string.Empty;
            if (!DA.GetData(0, ref name)) return;
            if (!DA.GetData(1, ref monthCriteria)) return;
            if (!DA.GetData(2, ref hoursCriteria)) return;

            // Enum.Parse throws on text that is not an exact member name, before any of the checks
            // below run.
            MonthFilter monthFilter = (MonthFilter)Enum.Parse(typeof(MonthFilter), monthCriteria);
            HourBlockFilter hourBlockFilter = (HourBlockFilter)Enum.Parse(typeof(HourBlockFilter), hoursCriteria);

            // Only a correctly spelled AllHours reaches this error, and the output is then left
            // empty.
            if (hourBlockFilter == HourBlockFilter.AllHours)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Thermal Comfort Index does not support AllHours. Select a specific hour block (Morning, Noon, Afternoon, or Evening).");
                return;
            }

            // With the defaults this is ByMonth(AllYear, Morning), and no hemisphere is involved.
            TimeFrame ctTimeFrame = TimeFrame.ByMonth(monthFilter, hourBlockFilter);
            ThermalComfortIndex analysis = new ThermalComfortIndex();
            analysis.DisplayName = name;
            analysis.TimeFrame = ctTimeFrame;

            DA.SetData(0, analysis);
        }
    }
}
