/*
 * Runs a single analysis and outputs it as an AnalysisResult. A solve does work only when the
 * client has tokens, an analysis arrives on input 0, and either the Run input is true or the
 * canvas button has set _buttonPressed. Execution blocks the solve until the asynchronous call
 * returns. The results are then flattened by AnalysisResult.FromAnalysis, and an ArgumentException
 * from that step becomes an error message.
 */
using Grasshopper.Kernel;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Signals;
using AlnoVel.Core.Analysis.IrradianceMap;
using AlnoVel.Grasshopper.Utility;
using Rhino;
using System;
using System.Threading.Tasks;
using AlnoVel.Core;
using AlnoVel.Core.Analysis.SunlightDuration;
using System.Drawing;
using AlnoVel.Core.Analysis.ViewablityAnalysis.ObservationPoint;
using AlnoVel.Core.Analysis.ViewablityAnalysis.ViewShed;
using AlnoVel.Core.Utility;
using AlnoVel.Core.Analysis.ViewablityAnalysis.SkyPointVisibility;

namespace AlnoVel.Grasshopper.SimulationComponents
{
  public class MELREZA_RunSimulations_Component : GH_Component
  {
    internal bool _shouldExpire = false;
    /// <summary>
    /// Set by the attributes' mouse-up handler and cleared in SolveInstance once it has been used,
    /// so one click triggers one run.
    /// </summary>
    internal bool _buttonPressed = false;
    internal bool _autoRefresh = false;

    public MELREZA_RunSimulations_Component()
        : base("RunSimulation", "RunSimulation",
          "Use this component to execute a simulation",
            "AlnoVel", "03 Simulation")
    {
    }

    protected override System.Drawing.Bitmap Icon => Core.Utility.Helpers.GetBitmap(Core.Properties.Resources.Icon_RunSimulation_24x24);
    public override Guid ComponentGuid => new Guid("7C5B7ED1-2BCB-444D-8ED5-90412CAC161D");

    public override void CreateAttributes()
    {
      // Replaces the default attributes with ones that draw the Run button.
      m_attributes = new MELREZA_RunSimulations_Attributes(this);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      var analysisParam = pManager.AddGenericParameter("Analysis", "A", "Analysis collection to run", GH_ParamAccess.item);
      // The analysis input is optional, so an unconnected input gives an empty result instead of a
      // missing-input error.
      this.Params.Input[analysisParam].Optional = true;

      pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Result", "Result", "Analysis Result.", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Without tokens the component warns and leaves its output empty.
      if (!Client.Instance.HasTokens())
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Authentication Failed!");
        return;
      }

      BaseAnalysis analysis = null;
      var run = false;
      if (DA.GetData(0, ref analysis))
      {
        if (analysis != null)
        {
          // The Run input is read first; when it can't be read or is false, the button flag alone
          // decides.
          if ((DA.GetData(1, ref run) && run) || _buttonPressed)
          {
            // The flag is reset before the CanExecute check, so a failed check does not leave a
            // run pending.
            _buttonPressed = false;

            if (!analysis.CanExecute)
            {
              AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Analysis not found in Project.\n\nDid you forget to Update the Project?");
              return;
            }

            // Task.Run moves the awaited work onto a thread-pool thread while this thread waits on
            // GetResult. Exceptions thrown by the execution are not caught by the try below.
            Task.Run(async () => await analysis.ExecuteAsyncWithRetry(Client.Instance, 3, 60000)).GetAwaiter().GetResult();
            try
            {
              // FromAnalysis throws ArgumentException when the analysis has no results, and that
              // exception lands in the catch.
              var result = AnalysisResult.FromAnalysis(analysis);
              DA.SetData(0, result);
            }
            catch (ArgumentException ex)
            {
              AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
          }
        }
      }
    }
  }
}
