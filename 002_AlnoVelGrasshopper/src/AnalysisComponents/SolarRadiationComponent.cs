/*
 * Builds a solar radiation analysis limited to a month and an hour block, and emits it on the
 * Analysis output. Each solve first ensures the Month and Hours inputs are fed by dropdown value
 * lists, then checks for a loaded project. It parses both strings to enums and combines them
 * through TimeFrame.ByMonth. The project's hemisphere is never read here.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Extensions;
using Rhino.Geometry;
using static AlnoVel.Core.Assets;
using AlnoVel.Core.Settings;
using AlnoVel.Grasshopper.Extensions;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class SolarRadiationComponent : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => GetImage(NamedAssets.SolarRadiation);
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("80E0A966-B971-4CA6-8C46-E0360EC91967");

        public SolarRadiationComponent() : base("SolarRadiation", "ctSolarRadiation", "Construct a solar radiation analysis from direction (° from North) and speed.", "climatetools.example", "02 Elements") { }

        /// <summary>
        /// Input 1 gets a list of every key of MonthRangeMap, built only when that input lacks a
        /// valid value list source. Each entry uses the enum name as both label and value, so the
        /// Enum.Parse in SolveInstance accepts it.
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

                // Expiring the list from a scheduled callback defers its recompute to the next
                // solution, which then carries the selected month into this component.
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
                // Undefined has no hour range, and CustomRange is excluded because these inputs carry no range bounds. AllHours
                // remains selectable here.
                foreach (HourBlockFilter item in EnumExtensions.GetValuesExcept(new HourBlockFilter[] { HourBlockFilter.Undefined, HourBlockFilter.CustomRange }))
                    dict.Add(item.ToString(), item.ToString());

                valueList.Update(dict);
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, $"Solar Radiation");
            // Both defaults are plain enum names, AllYear and AllHours, so unconnected inputs
            // parse without error.
            pManager.AddTextParameter("Month", "M", "Month of the analysis.", GH_ParamAccess.item, MonthFilter.AllYear.ToString());
            pManager.AddTextParameter("Hours", "H", "Hour of the analysis.", GH_ParamAccess.item, HourBlockFilter.AllHours.ToString());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "Solar radiation analysis.", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Lists are ensured before the project check, so they appear even while nothing is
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

            // Parsing is case-sensitive and throws on any text that is not an exact member name,
            // instead of adding a runtime message.
            MonthFilter monthFilter = (MonthFilter)Enum.Parse(typeof(MonthFilter), monthCriteria);
            HourBlockFilter hourBlockFilter = (HourBlockFilter)Enum.Parse(typeof(HourBlockFilter), hoursCriteria);
            // ByMonth receives no hemisphere argument. With the defaults this call is
            // ByMonth(AllYear, AllHours).
            TimeFrame ctTimeFrame = TimeFrame.ByMonth(monthFilter, hourBlockFilter);
            SolarRadiation analysis = new SolarRadiation();
            analysis.DisplayName = name;
            analysis.TimeFrame = ctTimeFrame;

            DA.SetData(0, analysis);
        }
    }
}
