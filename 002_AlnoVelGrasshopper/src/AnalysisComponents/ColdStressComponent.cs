/*
 * Grasshopper component that turns one display-name input into a ColdStress analysis object on its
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
  public class ColdStressComponent : GH_Component
  {
    public ColdStressComponent()
      : base(
      "ColdStress",
      "ctColdStress",
      string.Empty,
      "AlnoVel",
      "02 Analysis")
    {
    }

    protected override Bitmap Icon => GetImage(NamedAssets.ColdStressIcon24);

    /// <summary>
    /// Grasshopper matches saved instances of this component by this fixed GUID; changing it
    /// detaches them.
    /// </summary>
    public override Guid ComponentGuid => new Guid("D852258D-50DE-4719-977F-AAABE61DF3A5");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      // The default name lets the component solve with this input left unwired.
      pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, "Cold Stress");
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string name = string.Empty;
      // Without a name, the solve returns before anything is set on the output.
      if (!DA.GetData(0, ref name)) return;

      var analysis = new ColdStress()
      {
        DisplayName = name
      };
      DA.SetData(0, analysis);
    }
  }
}
