/*
 * Grasshopper component that reads a display name and emits a ThermalComfort analysis carrying
 * that name on its single output.
 */
using Grasshopper.Kernel;
using static AlnoVel.Core.Assets;
using AlnoVel.Core.Elements;
using AlnoVel.Grasshopper.Parameters;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
  public class ThermalComfortComponent : GH_Component
  {
    public ThermalComfortComponent()
      : base(
      "ThermalComfort",
      "ctThermalComfort",
      string.Empty,
      "AlnoVel",
      "02 Analysis")
    {
    }

    protected override Bitmap Icon => GetImage(NamedAssets.ThermalComfortIcon24);

    /// <summary>
    /// Grasshopper matches saved instances of this component by this fixed GUID; changing it
    /// detaches them.
    /// </summary>
    public override Guid ComponentGuid => new Guid("E87BA8CF-9726-4935-86F4-758FB7891B76");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      // The default name allows a solve even with the input unwired.
      pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, "Thermal Comfort");
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string name = string.Empty;
      // A failed read ends the solve before the output is set.
      if (!DA.GetData(0, ref name)) return;

      // The name is applied through the initializer after the parameterless constructor runs.
      var analysis = new ThermalComfort()
      {
        DisplayName = name
      };
      DA.SetData(0, analysis);
    }
  }
}
