/*
 * Outputs an OutdoorSurfaceTemperatureSettings object with the given display name and a newly
 * constructed Project. The single name input defaults to "Outdoor Thermal Comfort".
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_OutdoorSurfaceTemperatureSettings_Component : GH_Component
    {
        public MELREZA_OutdoorSurfaceTemperatureSettings_Component()
          : base("MELREZA_OutdoorSurfaceTemperatureSettings", "OutdoorSurfaceTemperatureSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_OutdoorSurfaceTemperature_24x24);
        public override Guid ComponentGuid => new Guid("EA198F7A-0A6C-47C0-9409-008D0F8472E4");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis", GH_ParamAccess.item, "Outdoor Thermal Comfort");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // A name that cannot be read ends the solve with no output.
            if (!DA.GetData(0, ref _name)) { return; }
            // The object is built and sent out in one pass, and each solve creates a separate
            // Project.
            var analysis = new OutdoorSurfaceTemperatureSettings() { Project = new Project(), DisplayName = _name };
            DA.SetData(0, analysis);
        }
    }
}
