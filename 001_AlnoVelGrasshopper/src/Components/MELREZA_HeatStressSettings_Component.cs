/*
 * Outputs a HeatStressSettings object that carries the given display name and a freshly
 * constructed Project. The only input is the name, which defaults to "Heat Stress".
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_HeatStressSettings_Component : GH_Component
    {
        public MELREZA_HeatStressSettings_Component()
          : base("MELREZA_HeatStressSettings", "HeatStressSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_HeatStress_24x24);
        public override Guid ComponentGuid => new Guid("8A6F040E-619A-4F90-BEC8-8D057BD4E1DD");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Heat Stress");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Heat Stress", "Heat Stress", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // If the name cannot be read, the method returns early and no settings object is
            // output.
            if (!DA.GetData(0, ref _name)) { return; }

            // A new Project is created on every solve rather than taken from the client.
            DA.SetData(0, new HeatStressSettings() { Project = new Project(), DisplayName = _name });
        }
    }
}
