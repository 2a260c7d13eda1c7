/*
 * Creates a sky view factor analysis that carries only a display name and sends it to the Analysis
 * output, provided a project is loaded.
 */
using System;
using Grasshopper.Kernel;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Settings;
using AlnoVel.Grasshopper.Extensions;
using Rhino.Geometry;
using static AlnoVel.Core.Assets;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class SkyViewFactorComponent : GH_Component
    {
        protected override System.Drawing.Bitmap Icon => GetImage(NamedAssets.SkyViewFactor);
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("C0C9B8C7-7A6B-4CF9-9D8A-AB12CD34EF56");

        public SkyViewFactorComponent() : base("SkyViewFactor", "ctSkyViewFactor", "Construct a sky view factor analysis.", "climatetools.example", "02 Elements") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, $"Sky View Factors");
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "Sky view factor analysis.", GH_ParamAccess.item);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without an active project the solve reports an error and leaves the output empty.
            // There are no value lists to create first, unlike the other analysis components.
            if (GrasshopperClient.Instance.ActiveProject is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Project not loaded.");
                return;
            }

            string name = string.Empty;
            // If the Name input yields no data, the solve ends with nothing on the output.
            if (!DA.GetData(0, ref name))
                return;

            SkyViewFactor analysis = new SkyViewFactor();
            analysis.DisplayName = name;

            DA.SetData(0, analysis);
        }
    }
}
