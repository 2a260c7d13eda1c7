/*
 * Outputs a SunlightHoursSettings object named from the single text input, which defaults to
 * "Sunlight Hours".
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_SunlightHoursSettings_Component : GH_Component
    {
        public MELREZA_SunlightHoursSettings_Component()
          : base("MELREZA_SunlightHoursSettings", "SunlightHoursSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_SunlightHours_24x24);
        public override Guid ComponentGuid => new Guid("5C647AD7-E030-4404-8AC8-E80EDD7D20F0");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Sunlight Hours");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            // If the name cannot be read, the method returns and the output stays empty.
            if (!DA.GetData(0, ref _name)) { return; }
            // Only DisplayName is set here, and unlike several sibling components no Project is
            // assigned.
            DA.SetData(0, new SunlightHoursSettings() { DisplayName = _name });
        }
    }
}
