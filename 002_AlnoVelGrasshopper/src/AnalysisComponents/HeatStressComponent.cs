/*
 * Grasshopper component that wraps a display-name input into a HeatStress analysis object on its
 * single output.
 */
using Grasshopper.Kernel;
using static AlnoVel.Core.Assets;
using AlnoVel.Core.Elements;
using AlnoVel.Grasshopper.Parameters;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
  public class HeatStressComponent : GH_Component
  {
    public HeatStressComponent()
      : base(
      "HeatStress",
      "ctHeatStress",
      string.Empty,
      "AlnoVel",
      "02 Analysis")
    {
    }

    protected override Bitmap Icon => GetImage(NamedAssets.HeatStressIcon24);

    /// <summary>
    /// Grasshopper matches saved instances of this component by this fixed GUID; changing it
    /// detaches them.
    /// </summary>
    public override Guid ComponentGuid => new Guid("8A6F040E-619A-4F90-BEC8-8D057BD4E1DD");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      // The default name lets the component solve when the input is left unwired.
      pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, "Heat Stress");
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
			string name = string.Empty;
			// If no name is read, the method returns and the output receives no analysis.
			if (!DA.GetData(0, ref name)) return;

      var analysis = new HeatStress() {
        DisplayName = name
        };
			DA.SetData(0, analysis);
    }
  }
}
