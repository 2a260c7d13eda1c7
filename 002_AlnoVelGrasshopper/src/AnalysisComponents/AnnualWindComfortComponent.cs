/*
 * Grasshopper component that reads a display name, a criteria string and a direction count, and
 * outputs one AnnualWindComfort analysis built from them. Before the analysis is built, the
 * criteria text is also run through Json.NET into a WindComfortCriteria value.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using static AlnoVel.Core.Assets;
using AlnoVel.Core.Elements;
using AlnoVel.Grasshopper.Parameters;
using Newtonsoft.Json;
using System;
using System.Drawing;
using AlnoVel.Core.Settings;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
  public class AnnualWindComfortComponent : GH_Component
  {
    /// <summary>
    /// Registers the component under the AlnoVel tab in the 02 Analysis panel, with an empty
    /// description.
    /// </summary>
    public AnnualWindComfortComponent()
      : base(
      "AnnualWindComfort",
      "ctAnnualWindComfort",
      string.Empty,
      "AlnoVel",
      "02 Analysis")
    {
    }

		private enum Checker
		{
			Four = 4,
			Eight = 8,
			Sixteen = 16
		}

		protected override Bitmap Icon => GetImage(NamedAssets.WindComfortIcon24);

    /// <summary>
    /// Grasshopper matches saved instances of this component by this fixed GUID, so changing it
    /// detaches existing definitions.
    /// </summary>
    public override Guid ComponentGuid => new Guid("D431CBC9-BAE9-4C7E-959D-552E6E6503FD");

    private void EnsureCriteriaValueList()
    {
    }

    private void EnsureDirectionsValueList()
    {
    }

    /// <summary>
    /// Every input has a default, so GetData still succeeds when nothing is wired in.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTextParameter("Name", "N", "Display name for the analysis.", GH_ParamAccess.item, "Annual Wind Comfort");
      pManager.AddTextParameter("Criteria", "C", "Wind Comfort criteria", GH_ParamAccess.item, "lawson-lddc");
      pManager.AddIntegerParameter("Directions", "D", "Number of Directions", GH_ParamAccess.item, 4);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      EnsureCriteriaValueList();
      EnsureDirectionsValueList();

      string name = string.Empty;
      string criteria = string.Empty;
      // int.MinValue is only a starting value; a successful GetData overwrites it.
      int directions = int.MinValue;

      // If any input yields no data, the solve returns early and the output stays empty.
      if (!DA.GetData(0, ref name)) return;
      if (!DA.GetData(1, ref criteria)) return;
      if (!DA.GetData(2, ref directions)) return;

      // Deserialize JSON to enum
      var ownMethodResult = JsonConvert.DeserializeObject<WindComfortCriteria>($@"""{criteria}""");

      // ToString
      string stringMethodResult = ownMethodResult.ToString();

      // Enum.Parse
      var enumMethodResult = (WindComfortCriteria)Enum.Parse(typeof(WindComfortCriteria), stringMethodResult);

      // Enum.TryParse
      Enum.TryParse(stringMethodResult, out WindComfortCriteria tryParseMethodResult);

      // The analysis receives the raw criteria text and the direction count as read, and the
      // display name is set afterwards through the initializer.
      var analysis = new AnnualWindComfort(criteria, directions)
      {
        DisplayName = name
      };
      DA.SetData(0, analysis);
    }
  }
}
