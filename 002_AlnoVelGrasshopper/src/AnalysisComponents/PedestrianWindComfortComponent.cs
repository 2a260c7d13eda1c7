/*
 * Builds a pedestrian wind comfort analysis from four text inputs and emits it on the single
 * Analysis output. Each solve first makes sure the Criteria, Season and Hours inputs are fed by
 * dropdown value lists. It creates and fills any list that is missing and schedules it to expire,
 * so its choice reaches the next solve. After confirming a project is loaded, it resolves the
 * criteria string through the wind comfort criteria map and parses the season and hour strings to
 * enums. The project's hemisphere then turns the season into the time frame attached to the
 * analysis.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Settings;
using AlnoVel.Grasshopper.Extensions;
using Rhino.Geometry;
using static AlnoVel.Core.Assets;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class PedestrianWindComfortComponent : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => GetImage(NamedAssets.PedestrianWindComfortIcon24);
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("201AC2D2-59A8-4A17-B5F2-4C10A6F6E015");

        /// <summary>
        /// The empty third argument leaves the component description blank, and the last two
        /// strings place it in the ribbon tab and panel.
        /// </summary>
        public PedestrianWindComfortComponent() : base("PedestrianWindComfort", "ctPedestrianWindComfort", "", "climatetools.example", "02 Elements") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The criteria default must be a key of WindComfortCriteriaMap, or the solve stops
            // with the invalid-criteria error. The season and hour defaults are enum names, so
            // Enum.Parse accepts them unchanged.
            pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, $"Pedestrian Wind Comfort");
            pManager.AddTextParameter("Criteria", "C", "Wind Comfort criteria", GH_ParamAccess.item, "lawson-lddc");
            pManager.AddTextParameter("Season", "S", "Season to filter.", GH_ParamAccess.item, SeasonFilter.AllSeasons.ToString());
            pManager.AddTextParameter("Hours", "H", "Hour of the analysis.", GH_ParamAccess.item, HourBlockFilter.AllHours.ToString());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The lists are ensured before the project check, so they appear even while no project
            // is loaded.
            EnsureCriteriaValueList();
            EnsureSeasonsValueList();
            EnsureHoursValueList();

            if (GrasshopperClient.Instance.ActiveProject is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Project not loaded.");
                return;
            }

            string name = string.Empty;
            string criteria = string.Empty;
            string seasonCriteria = string.Empty;
            string hoursCriteria = string.Empty;
            // Any input that yields no data ends the solve without setting the output.
            if (!DA.GetData(0, ref name)) return;
            if (!DA.GetData(1, ref criteria)) return;
            if (!DA.GetData(2, ref seasonCriteria)) return;
            if (!DA.GetData(3, ref hoursCriteria)) return;

            // The lookup uses the map's keys. Lists are only built when missing, so a list made
            // from an older map can still offer a key that is gone, and deleting it is what makes
            // the next solve regenerate it.
            if (!Core.Settings.Mappings.WindComfortCriteriaMap.TryGetValue(criteria, out WindComfortCriteria windComfortCriteria))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid Criteria selected. Delete the Value List component to refresh.");
                return;
            }

            HemisphereFilter hemisphere = GrasshopperClient.Instance.ActiveProject.Hemisphere;
            // This Enum.Parse overload is case-sensitive and throws on text that is not an exact
            // member name, so a mistyped wired value fails with an exception rather than a runtime
            // message.
            SeasonFilter seasonFilter = (SeasonFilter)Enum.Parse(typeof(SeasonFilter), seasonCriteria);
            HourBlockFilter hourBlockFilter = (HourBlockFilter)Enum.Parse(typeof(HourBlockFilter), hoursCriteria);
            // BySeason receives the project hemisphere along with the season, so the same season
            // choice can yield different time frames in the two hemispheres.
            TimeFrame ctTimeFrame = TimeFrame.BySeason(hemisphere, seasonFilter, hourBlockFilter);
            PedestrianWindComfort analysis = new PedestrianWindComfort(windComfortCriteria);
            analysis.DisplayName = name;
            analysis.TimeFrame = ctTimeFrame;

            DA.SetData(0, analysis);
        }

        /// <summary>
        /// Input 1 gets a criteria list only when its source is not already a valid value list, and
        /// an existing list is left untouched even if the map has changed.
        /// </summary>
        private void EnsureCriteriaValueList()
        {
            int inputIndex = 1;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Criteria", "Criteria", "Wind comfort criteria to apply.", xOffset: 100f, yOffset: 33f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Each entry pairs the enum's display name with its map key, the string
                // SolveInstance resolves. Two map keys for the same enum value would make Add
                // throw on the repeated name.
                foreach (KeyValuePair<string, WindComfortCriteria> pair in Core.Settings.Mappings.WindComfortCriteriaMap)
                    dict.Add(pair.Value.ToString(), pair.Key);
                valueList.Update(dict);

                // The new list is expired from a callback scheduled 5 ms ahead rather than during
                // the current solution, so it recomputes in the next solution and its selection
                // flows into this component then.
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }

        private void EnsureSeasonsValueList()
        {
            int inputIndex = 2;
            if (!this.InputSourceIsValid(inputIndex, 1, typeof(GH_ValueList)))
            {
                var valueList = this.AddValueList(inputIndex, "Season", "Season", "Season to filter.", xOffset: 55f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // With no project loaded, the null-conditional yields null rather than South, so
                // the northern season names are offered.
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
                var valueList = this.AddValueList(inputIndex, "Hours", "Hours", "Hours of the day.", xOffset: 63f, yOffset: 33f);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Every key of HoursOfTheDayMap is offered, with no exclusions, unlike the hour
                // lists of the month-based components.
                foreach (HourBlockFilter item in Core.Settings.Mappings.HoursOfTheDayMap.Keys)
                    dict.Add(item.ToString(), item.ToString());

                valueList.Update(dict);
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }
    }
}
