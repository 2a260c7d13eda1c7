/*
 * Outputs a heat stress settings object named "Heat Stress" and takes no inputs, so each solve
 * yields a new instance with only its display name set here.
 */
using Grasshopper.Kernel;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class MELREZA_HeatStressSettings_Component : GH_Component
    {
        public MELREZA_HeatStressSettings_Component() : base("MELREZA_HeatStressSettings", "HeatStressSettings", "", "AlnoVel", "02 Analysis") {}

        /// <summary>
        /// Here Helpers resolves to the core utility class through its using directive, and the
        /// solar radiation icon resource is reused.
        /// </summary>
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_SolarRadiation_24x24);

        public override Guid ComponentGuid => new Guid("8A6F040E-619A-4F90-BEC8-8D057BD4E1DD");

        /// <summary>
        /// No inputs are registered, so no missing data can stop the solve early.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager){}
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Heat Stress", "Heat Stress", "", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA) 
            => DA.SetData(0, new HeatStressSettings() { DisplayName = "Heat Stress" });
    }
}
