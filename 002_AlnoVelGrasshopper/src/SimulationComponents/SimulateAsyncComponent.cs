/*
 * Runs a list of analyses in the background and shows each result on its own output, one generic
 * item output per analysis, named after its DisplayName. A solve first rebuilds the outputs when
 * their count or names no longer match the input; the rebuild happens in a scheduled solution, and
 * any run waits for a later solve. When the Run button sets buttonPressed, the next solve starts
 * one task per analysis and returns with no data. Each finished task stores its result in
 * ProperResults and AnalysisResponses, flags its output in ExpireOutputFlags and schedules
 * Callback, so later solves emit the stored results and only flagged outputs expire downstream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using AlnoVel.Core;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Settings;
using Rhino;
using Rhino.Geometry;

namespace AlnoVel.Grasshopper.SimulationComponents
{
    public class SimulateAsyncComponent : GH_Component, IGH_VariableParameterComponent
    {
        public SimulateAsyncComponent() : base("Simulate", "ctSimulate", "Use this component to execute a collection of simulations.", "alnovel", "03 Simulation")
        {
            CurrentAnalysisList = new List<BaseAnalysis>();
            // Forces the first solve that receives analyses to rebuild the outputs, even when
            // their names already match.
            reloadParams = true;
        }
        /// <summary>
        /// The Run button is ignored while this reads EXECUTING; it starts as NONE.
        /// </summary>
        public ExecutionStatus Status { get; internal set; } = ExecutionStatus.NONE;
        private bool reloadParams = false;
        /// <summary>
        /// Indexed like CurrentAnalysisList and the outputs; replaced by new arrays whenever the
        /// outputs are rebuilt.
        /// </summary>
        public AnalysisResult[] ProperResults { get; set; }
        /// <summary>
        /// A non-null entry marks that the matching slot in ProperResults holds a finished result
        /// that solves may output.
        /// </summary>
        public string[] AnalysisResponses { get; set; }
        public List<BaseAnalysis> CurrentAnalysisList { get; set; }

        /// <summary>
        /// Set by the attributes on a Run click and cleared by the solve that starts the runs.
        /// </summary>
        internal bool buttonPressed = false;

        protected override Bitmap Icon
        {
            get
            {
                return Core.Assets.GetImage(Core.Assets.NamedAssets.RunSimulationIcon24);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B8D956D4-A6DC-44E4-ADFC-269CE29E73EE"); }
        }

        /// <summary>
        /// True only when the analysis list exists and has one entry per output; false while the
        /// list is null, since a null count never equals an int.
        /// </summary>
        public bool IsIOReady => CurrentAnalysisList?.Count == Params.Output.Count;
        public int OutputCount
        {
            get
            {
                // Returns -1 so that loops bounded by OutputCount do nothing while the list and
                // the outputs disagree; for example, 3 analyses and 2 outputs give -1.
                if (!IsIOReady) return -1;
                return CurrentAnalysisList.Count;
            }
        }
        /// <summary>
        /// One flag per output; true means the output holds a new result and must expire downstream
        /// on the next expiry.
        /// </summary>
        public bool[] ExpireOutputFlags { get; set; }

        #region VARIABLE PARAMS
        /// <summary>
        /// Users cannot add or remove outputs from the canvas; the outputs follow the analysis list
        /// only through VariableParameterMaintenance.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        /// <summary>
        /// Builds a generic single-item output whose Name is the analysis DisplayName, which
        /// ShouldOutputParamsBeReloaded later compares against; the input side, an empty list or a
        /// null analysis give null.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output &&
                CurrentAnalysisList != null && CurrentAnalysisList.Count > 0 &&
                index <= CurrentAnalysisList.Count)
            {
                var analysis = CurrentAnalysisList[index];
                if (analysis != null)
                {
                    return new Param_GenericObject
                    {
                        Name = analysis.DisplayName,
                        NickName = analysis.DisplayName,
                        Description = analysis.DisplayName,
                        MutableNickName = false,
                        Access = GH_ParamAccess.item
                    };
                }
            }

            return null;
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        /// <summary>
        /// Parameters cannot change inside a running solve, so the rebuild is deferred to a
        /// solution scheduled 5 ms out.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (OnPingDocument() != null)
            {
                OnPingDocument().ScheduleSolution(5,
                new GH_Document.GH_ScheduleDelegate(_callback =>
                {
                    if (CurrentAnalysisList != null && CurrentAnalysisList.Count > 0 && CurrentAnalysisList[0] != null)
                    {
                        // Walks the outputs backward. Each output's downstream inputs have their
                        // source lists cleared and its recipients are emptied before it is
                        // unregistered, so no wire refers to a removed output.
                        for (int i = Params.Output.Count - 1; i >= 0; i--)
                        {
                            var param = Params.Output[i];
                            for (int j = 0; j < param.Recipients.Count; j++)
                            {
                                var rec = param.Recipients[j];
                                rec.Sources.Clear();
                            }
                            param.Recipients.Clear();

                            Params.UnregisterOutputParameter(param);
                        }

                        Params.Output.Clear();
                        ExpireOutputFlags = Array.Empty<bool>();
                        // Fresh all-false flags sized to the new outputs; runs started earlier
                        // write to the arrays they captured.
                        ExpireOutputFlags = new bool[CurrentAnalysisList.Count];
                        for (int i = 0; i < CurrentAnalysisList.Count; i++)
                        {
                            var param = CreateParameter(GH_ParameterSide.Output, i);
                            Params.RegisterOutputParam(param);
                            ExpireOutputFlags[i] = false;
                        }
                    }
                    // Runs even when the list is null, in which case the old outputs stay in place
                    // and IsIOReady turns false.
                    Params.OnParametersChanged();
                })
              );
            }
        }

        #endregion VARIABLE PARAMS

        public override void CreateAttributes()
        {
            m_attributes = new SimulateAsyncComponentAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int analyses = pManager.AddGenericParameter("Analyses", "A", "Analysis collection to run", GH_ParamAccess.list);
            Params.Input[analyses].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        /// <summary>
        /// Expires only the outputs whose flag is set and clears those flags, so a finished
        /// analysis refreshes its own downstream objects and leaves the others alone.
        /// </summary>
        protected override void ExpireDownStreamObjects()
        {
            if (IsIOReady && ExpireOutputFlags != null)
            {
                for (int i = 0; i < OutputCount; i++)
                {
                    if (ExpireOutputFlags[i])
                    {
                        Params.Output[i].ExpireSolution(false);
                        ExpireOutputFlags[i] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Scheduled after each finished run; it expires the component only if some output is
        /// flagged, and ExpireDownStreamObjects then consumes the flags.
        /// </summary>
        public void Callback(GH_Document doc)
        {
            bool expire = false;
            foreach (bool item in ExpireOutputFlags)
            {
                if (item)
                {
                    expire = true;
                    break;
                }
            }
            if (expire)
                ExpireSolution(false);
        }

        /// <summary>
        /// True if any analysis in the list is EXECUTING.
        /// </summary>
        internal bool IsExecuting()
        {
            foreach (var item in CurrentAnalysisList)
            {
                if (item.Status == ExecutionStatus.EXECUTING)
                    return true;
            }
            return false;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            {
                // Without authentication or an active project, the solve stops before reading
                // input and leaves the outputs empty.
                if (!GrasshopperClient.Instance.IsAuthenticated())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Authentication Failed!");
                    return;
                }

                if (GrasshopperClient.Instance.ActiveProject == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Active Project!");
                    return;
                }

                DA.DisableGapLogic();
                Message = string.Empty;
                List<BaseAnalysis> analysisList = new List<BaseAnalysis>();
                if (DA.GetDataList(0, analysisList) && analysisList.Count > 0)
                {
                    // Null items are left out, so that every output has an analysis behind it.
                    analysisList.RemoveAll(a => a == null);
                    CurrentAnalysisList = analysisList;

                    // Example: outputs named A and B with input analyses A and C cause a reload. A
                    // pending press is not cleared here, so it runs in a later solve once the
                    // outputs match.
                    if (ShouldOutputParamsBeReloaded(CurrentAnalysisList) || reloadParams)
                    {
                        reloadParams = false;
                        // New arrays sized to the new list discard the results kept for the old
                        // outputs.
                        ProperResults = new AnalysisResult[CurrentAnalysisList.Count];
                        AnalysisResponses = new string[CurrentAnalysisList.Count];
                        VariableParameterMaintenance();
                        return;
                    }
                    else if (buttonPressed)
                    {
                        buttonPressed = false;

                        // The tasks are started and not awaited, so this solve ends with no output
                        // data while the analyses run.
                        List<Task> tasks = new List<Task>();
                        // The runs report into the arrays of this press: outputs rebuilt meanwhile
                        // get new arrays and do not take results of the analyses run here.
                        var results = ProperResults;
                        var responses = AnalysisResponses;
                        var flags = ExpireOutputFlags;
                        for (int i = 0; i < analysisList.Count; i++)
                        {
                            // A 1-based number used only to tag log lines.
                            int taskId = i + 1;
                            // A per-iteration copy of i, since lambdas capturing the loop variable
                            // itself would all see its final value.
                            int parameterIndex = i;
                            // Read before the task starts, because the task may change Status
                            // before the log line below runs.
                            bool isRestoring = analysisList[i].Status == ExecutionStatus.COMPLETED;
                            Task task = Task.Run(async () =>
                            {
                                try
                                {
                                    var analysis = analysisList[parameterIndex];
                                    // Analyses that have not run or have failed are executed, and
                                    // completed ones restore their results. Any other status, such
                                    // as EXECUTING, does nothing here, yet still reaches the UI
                                    // step and copies the current Result.
                                    switch (analysis.Status)
                                    {
                                        case ExecutionStatus.FAILED:
                                        case ExecutionStatus.NONE:
                                        case ExecutionStatus.READY:
                                            await analysis.ExecuteAsync(3, 200_000);
                                            break;
                                        case ExecutionStatus.COMPLETED:
                                            await analysis.RestoreResultsAsync();
                                            break;
                                        default:
                                            break;
                                    }


                                    // Results are written on the UI thread, where solves read
                                    // them, and a solution is scheduled 5 ms out to run Callback.
                                    RhinoApp.InvokeOnUiThread(new Action(() =>
                                    {
                                        RhinoApp.WriteLine($"<{taskId}> Completed {analysisList[parameterIndex].DisplayName}!");

                                        results[parameterIndex] = analysis.Result;
                                        responses[parameterIndex] = "responseData";
                                        flags[parameterIndex] = true;

                                        OnPingDocument().ScheduleSolution(5, new GH_Document.GH_ScheduleDelegate(Callback));
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    // A failed run is only logged. Its flag and slots are not
                                    // touched, so its output keeps whatever it held before.
                                    RhinoApp.InvokeOnUiThread(new Action(() =>
                                    {
                                        RhinoApp.WriteLine(ex.Message);
                                        RhinoApp.WriteLine($"<{taskId}> Failed {analysisList[parameterIndex].DisplayName} !");
                                    }));
                                }
                            }
                            );
                            tasks.Add(task);

                            if (isRestoring)
                                RhinoApp.WriteLine($"<{taskId}> Restoring {analysisList[parameterIndex].DisplayName} ...");
                            else
                                RhinoApp.WriteLine($"<{taskId}> Running {analysisList[parameterIndex].DisplayName} ...");
                        }
                    }
                    else if (AnalysisResponses != null)
                    {
                        // A solve with no reload and no press emits each stored result whose
                        // response is set; with an OutputCount of -1, nothing is emitted.
                        for (int i = 0; i < OutputCount; i++)
                        {
                            if (AnalysisResponses[i] != null)
                            {
                                DA.SetData(i, ProperResults[i]);
                            }
                        }
                    }
                }
                else
                {
                    // With no input the list becomes null. The scheduled maintenance then keeps
                    // the existing outputs, and IsIOReady stays false until analyses arrive.
                    CurrentAnalysisList = null;
                    VariableParameterMaintenance();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter Project failed to collect data");
                    return;
                }
            }
        }

        /// <summary>
        /// True when the output count differs from the list length, or when any output Name differs
        /// from the DisplayName at the same index.
        /// </summary>
        private bool ShouldOutputParamsBeReloaded(List<BaseAnalysis> analysisList)
        {
            if (Params.Output.Count != analysisList.Count)
            {
                return true;
            }
            for (int i = 0; i < analysisList.Count; i++)
            {
                if (analysisList[i] == null || analysisList[i].DisplayName != Params.Output[i].Name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
