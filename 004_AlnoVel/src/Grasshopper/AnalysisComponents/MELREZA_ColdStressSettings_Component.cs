/*
 * Outputs a cold stress settings object named "Cold Stress" and takes no inputs, so each solve
 * yields a new instance with only its display name set here.
 */
using Grasshopper.Kernel;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class MELREZA_ColdStressSettings_Component : GH_Component
    {
        public MELREZA_ColdStressSettings_Component() : base("MELREZA_ColdStressSettings", "ColdStressSettings", "", "AlnoVel", "02 Analysis") {}

        /// <summary>
        /// Here Helpers resolves to the core utility class through its using directive, and the
        /// sunlight hours icon resource is reused.
        /// </summary>
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_SunlightHours_24x24);

        public override Guid ComponentGuid => new Guid("D852258D-50DE-4719-977F-AAABE61DF3A5");

        /// <summary>
        /// No inputs are registered, so no missing data can stop the solve early.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager){}
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Cold Stress", "Cold Stress", "", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA) 
            => DA.SetData(0, new ColdStressSettings() { DisplayName = "Cold Stress" });
    }
}
