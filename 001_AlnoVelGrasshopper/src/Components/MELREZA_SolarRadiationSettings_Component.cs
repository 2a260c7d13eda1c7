/*
 * Reads a name and a start and end value, which default to 1 and 12. It outputs a SolarRadiation
 * object whose AnalysisPeriod is the pair (start, end), but only when the pair passes validation.
 * An invalid period adds a warning and leaves the output empty. No Project is attached.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_SolarRadiationSettings_Component : GH_Component
    {
        public MELREZA_SolarRadiationSettings_Component()
          : base("MELREZA_SolarRadiationSettings", "SolarRadiationSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_SolarRadiation_24x24);
        public override Guid ComponentGuid => new Guid("DD126711-74C3-4266-BBB4-2649EDE8FB3C");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Solar Radiation");
            pManager.AddIntegerParameter("Start", "S", "Start of time period.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("End", "E", "End of time period.", GH_ParamAccess.item, 12);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        /// <summary>
        /// The checks run in order and stop at the first failure, so at most one warning is added
        /// per solve. Example: start 3 and end 2 pass both range checks and fail only the third
        /// check. Equal values such as (5, 5) are accepted.
        /// </summary>
        private bool AnalysisPeriodIsValid(int start, int end)
        {
            if (start < 1 || start > 12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Start time is out of range.");
                return false;
            }

            if (end < 1 || end > 12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "End time is out of range.");
                return false;
            }

            if (start > end)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Start time cannot succeed End time.");
                return false;
            }

            return true;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // The -1 values are replaced by GetData, and if a read fails the method returns before
            // they are used.
            int start = -1;
            int end= -1;
            if (!DA.GetData(0, ref _name)) { return; }
            if (!DA.GetData(1, ref start)) { return; }
            if (!DA.GetData(2, ref end)) { return; }
            // Validation happens before construction, so an invalid period never produces a
            // settings object.
            if (!AnalysisPeriodIsValid(start, end)) { return; }

            var analysis = new SolarRadiation() 
            { 
                DisplayName = _name,
            };
            // The tuple is stored exactly as validated, with start first.
            analysis.AnalysisPeriod = (start, end);
            DA.SetData(0, analysis);
        }
    }
}
