/*
 * Outputs a ThermalComfortSettings object with the given display name and a freshly constructed
 * Project. The only input is the name, which defaults to "Thermal Comfort".
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_ThermalComfortSettings_Component : GH_Component
    {
        public MELREZA_ThermalComfortSettings_Component()
          : base("MELREZA_ThermalComfort", "ThermalComfortSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_ThermalComfort_24x24);
        public override Guid ComponentGuid => new Guid("E87BA8CF-9726-4935-86F4-758FB7891B76");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Thermal Comfort");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // A failed name read ends the solve without setting the output.
            if (!DA.GetData(0, ref _name)) { return; }
            // Each solve gets its own new Project instead of the client's current project.
            DA.SetData(0, new ThermalComfortSettings() { Project = new Project(), DisplayName = _name });
        }
    }
}
