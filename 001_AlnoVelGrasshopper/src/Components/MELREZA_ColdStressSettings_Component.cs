/*
 * Outputs a ColdStressSettings object that carries the given display name and a freshly
 * constructed Project. The only input is the name, which defaults to "Cold Stress".
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_ColdStressSettings_Component : GH_Component
    {
        public MELREZA_ColdStressSettings_Component()
          : base("MELREZA_ColdStressSettings", "ColdStressSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_ColdStress_24x24);
        public override Guid ComponentGuid => new Guid("D852258D-50DE-4719-977F-AAABE61DF3A5");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Cold Stress");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Cold Stress", "Cold Stress", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // If the name cannot be read, the method returns before SetData and the output stays
            // empty for this solve.
            if (!DA.GetData(0, ref _name)) { return; }
            // A new Project is built on each solve, so each output object has its own project
            // instance.
            DA.SetData(0, new ColdStressSettings() { Project = new Project(), DisplayName = _name });
        }
    }
}
