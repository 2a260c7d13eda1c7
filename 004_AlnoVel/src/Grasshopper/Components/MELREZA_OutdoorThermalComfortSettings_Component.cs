/*
 * Produces a UTCI analysis settings object from a name and from start and end values, after
 * checking that the period lies within 1 to 12 and runs forward. An invalid period adds an error
 * message to the component and leaves the output empty. A valid period is stored as a tuple on the
 * analysis, which gets a newly created project.
 */
using Grasshopper.Kernel;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_OutdoorThermalComfortSettings_Component : GH_Component
    {
        public MELREZA_OutdoorThermalComfortSettings_Component() : base("MELREZA_UTCISettings", "UTCISettings", "", "AlnoVel", "02 Analysis") {}

        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_OutdoorThermalComfort_24x24);

        public override Guid ComponentGuid => new Guid("E87BA8CF-9726-4935-86F4-758FB7891B76");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "UTCI");
            pManager.AddIntegerParameter("Start", "S", "Start of time period.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("End", "E", "End of time period.", GH_ParamAccess.item, 12);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);

        /// <summary>
        /// Runs the checks in order and reports only the first one that fails. For example, start
        /// 13 with end 0 gives only the start error, start 5 with end 3 gives the ordering error,
        /// and equal values such as 6 and 6 pass.
        /// </summary>
        private bool AnalysisPeriodIsValid(int start, int end)
        {
            if (start < 1 || start > 12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Start time is out of range.");
                return false;
            }
            else if (end < 1 || end > 12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "End time is out of range.");
                return false;
            }
            else if (start > end)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Start time cannot succeed End time.");
                return false;
            }
            else return true;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string nameInput = string.Empty;
            // The -1 defaults sit outside the valid range but are overwritten whenever GetData
            // succeeds; when it fails, the method returns before they are used.
            int startInput = -1;
            int endInput = -1;

            if (!DA.GetData(0, ref nameInput)) return;
            if (!DA.GetData(1, ref startInput)) return;
            if (!DA.GetData(2, ref endInput)) return;

            // Validation runs before the analysis is built, so an out-of-range period yields an
            // error message and no output instead of a settings object.
            if (!AnalysisPeriodIsValid(startInput, endInput)) return;

            // Project is a new instance here, unlike the wind comfort component, which takes the
            // client's current project; the period is stored as the (start, end) pair, for example
            // (1, 12) with the defaults.
            Core.Analysis.UTCI analysis = new()
            {
                Project = new(),
                DisplayName = nameInput,
                AnalysisPeriod = (startInput, endInput)
            };

            DA.SetData(0, analysis);
            return;
        }
    }
}
