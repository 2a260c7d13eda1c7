/*
 * Runs a list of analyses as background tasks and gives each one its own generic output, named
 * after the analysis. SolveInstance picks one of three paths. If the names or count of the outputs
 * no longer match the inputs, it rebuilds the outputs through a scheduled solution. If the button,
 * Run or auto-refresh asks for a run, it starts one task per analysis. Otherwise it copies stored
 * results to the outputs. Each finished task stores its result, raises that output's expire flag
 * and schedules Callback. Callback then forces a publish-only solve, and ExpireDownStreamObjects
 * expires only the flagged outputs. The attributes class adds a "Run" button that sets
 * _buttonPressed and expires the component.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using AlnoVel.Grasshopper.SimulationComponents;
using AlnoVel.Grasshopper.Utility;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AlnoVel.Grasshopper.Components
{
    /// <summary>
    /// Represents a component for executing a collection of simulations.
    /// </summary>
    /// <remarks>It extends the functionality provided by the GH_Component class from Grasshopper and implements the IGH_VariableParameterComponent interface,
    /// enabling dynamic parameter management.</remarks>
    public class MELREZA_RunSimulations_AsyncComponent : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Gets or sets the analysis result.
        /// </summary>
        /// <value>
        /// The properties results.
        /// </value>
        public AnalysisResult[] ProperResults { get; set; }
        /// <summary>
        /// Indexed like CurrentAnalysisList; a non-null entry means the result at the same index in
        /// ProperResults is ready to be published.
        /// </summary>
        public string[] AnalysisResponses { get; set; }
        public List<BaseAnalysis> CurrentAnalysisList { get; set; }
        private ToolStripMenuItem _autoRefreshMenuItem;
        /// <summary>
        /// Set by Callback and reset at the start of the next SolveInstance, so that one solve
        /// publishes results without starting new runs.
        /// </summary>
        internal bool _shouldExpire;
        /// <summary>
        /// Set by the Run button attributes and reset as soon as a run starts.
        /// </summary>
        internal bool _buttonPressed;
        /// <summary>
        /// Toggled by the context menu item; when set, any solve that is not publish-only starts a
        /// run.
        /// </summary>
        internal bool _autoRefresh;

        private Mesh _mesh;
        private string _response = string.Empty;
        /// <summary>
        /// Read by the Run button attributes through CommandState; while it is Running, clicks fall
        /// through to the base handling.
        /// </summary>
        private CommandState _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="MELREZA_RunSimulations_AsyncComponent"/> class.
        /// Sets up the properties of the Grasshopper component including its name, description, and category in the plugin.
        /// </summary>
        public MELREZA_RunSimulations_AsyncComponent()
            : base
            (
                "RunSimulationsAsync",
                "RunSimulationsAsync",
                "Use this component to execute a collection of simulations.",
                "AlnoVel",
                "03 Simulation"
            )
        {
            _autoRefreshMenuItem = new ToolStripMenuItem("AutoRefresh", null, OnAutoRefreshMenuItemClicked);
            CurrentAnalysisList = new List<BaseAnalysis>();// Initialize CurrentAnalysisList
        }


        /// <summary>
        /// Sets up the custom attributes and UI elements for the Grasshopper component.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new MELREZA_RunSimulations_Attributes(this);
        }

        /// <summary>
        /// Gets the icon for this component.
        /// </summary>
        protected override Bitmap Icon => Helpers.GetBitmap(AlnoVel.Core.Properties.Resources.Icon_RunSimulation_24x24);

        public override Guid ComponentGuid => new Guid("B8D956D4-A6DC-44E4-ADFC-269CE29E73EE");

        public CommandState CommandState => _state;

        /// <summary>
        /// True only when there is one output per analysis; a null list compares as false. With 3
        /// analyses and 3 outputs OutputCount is 3, otherwise -1, so loops bounded by it do nothing
        /// when outputs are mismatched.
        /// </summary>
        public bool IsIOReady => CurrentAnalysisList?.Count == Params.Output.Count;

        public int OutputCount => IsIOReady ? CurrentAnalysisList.Count : -1;
        /// <summary>
        /// One flag per output, raised when that analysis finishes and cleared by
        /// ExpireDownStreamObjects once the output has been expired.
        /// </summary>
        public bool[] ExpireOutputFlags { get; set; }

        /// <summary>
        /// Registers the input parameters for the component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Optional so the component still solves with nothing connected; SolveInstance then
            // reaches its else branch and warns.
            var index = pManager.AddGenericParameter("Analyses", "A", "Analysis collection to run", GH_ParamAccess.list);
            Params.Input[index].Optional = true;
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers the output parameters for the component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        /// <summary>
        /// Shows the current state in the component message and always leaves _state as Inactive.
        /// It returns _response only for Completed. For RanIntoErrors it raises _response as an
        /// error message, and every other case returns an empty string.
        /// </summary>
        public string SetComponentState()
        {
            switch (_state)
            {
                default:
                    base.Message = "Inactive";
                    _state = CommandState.Inactive;
                    break;
                case CommandState.RanIntoErrors:
                    base.Message = "ERROR!";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _response);
                    _state = CommandState.Inactive;
                    break;
                case CommandState.Completed:
                    base.Message = "Complete!";
                    _state = CommandState.Inactive;
                    return _response;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fails with an error message when more than one source is wired into the first input.
        /// </summary>
        private bool HandleComponentIO()
        {
            if (Params.Input != null && Params.Input[0].SourceCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connect a single Project object");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Instead of expiring every output, only outputs whose flag is set are expired, and each
        /// such flag is cleared. Example: flags {false, true, false} expire output 1 alone, so
        /// wires from outputs whose analyses are still running keep their data. If the outputs are
        /// mismatched or the flags are null, nothing downstream is expired.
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

        protected override void BeforeSolveInstance()
        {
            // Only a warning; the solve still goes ahead without tokens.
            if (!Client.Instance.HasTokens())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Authentication Failed!");
            }
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Runs as a scheduled-solution callback after a task completes; if no flag is raised, the
        /// component is left as it is.
        /// </summary>
        public void Callback(GH_Document doc)
        {
            bool mightExpire = false;
            foreach (bool expireObject in ExpireOutputFlags)
            {
                if (expireObject == true)
                {
                    mightExpire = true;
                    break;
                }
            }
            if (mightExpire)
            {
                // Marks the coming solve as one that only publishes the finished results.
                _shouldExpire = true;
                // Expiring without a recompute request is enough here, because the scheduled
                // solution that invoked this callback solves the component next.
                ExpireSolution(false);
            }
        }


        /// <summary>
        /// Solves the instance of the component. It validates inputs, processes analysis, and sets the results.
        /// </summary>
        /// <param name="DA">Data Access object used to retrieve input data and set output data.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Gap logic is turned off because a solve may assign only some outputs, or none at
            // all.
            DA.DisableGapLogic();
            Message = string.Empty;

            var analysisList = new List<BaseAnalysis>();
            // A failed read and an empty list both lead to the else branch.
            if (DA.GetDataList(0, analysisList) && analysisList.Count > 0)
            {
                bool runButton = false;
                DA.GetData(1, ref runButton);
                // A solve started by Callback does not start the runs again, even with Run held
                // true or auto-refresh on; it only publishes the results.
                bool publishOnly = _shouldExpire;
                _shouldExpire = false;
                CurrentAnalysisList = analysisList;

                // The reload path starts no runs in this solve: it sizes fresh arrays to the list,
                // and the outputs are rebuilt later in a scheduled solution.
                if (ShouldOutputParamsBeReloaded(CurrentAnalysisList))
                {
                    ProperResults = new AnalysisResult[CurrentAnalysisList.Count];
                    AnalysisResponses = new string[CurrentAnalysisList.Count];
                    VariableParameterMaintenance();
                }

                else if (_buttonPressed || (!publishOnly && (_autoRefresh || runButton)))
                {
                    _buttonPressed = false;
                    // Outputs restored from a saved document already match, so the arrays may not
                    // exist yet; each task writes into the arrays of its own run.
                    var results = ProperResults ??= new AnalysisResult[analysisList.Count];
                    var responses = AnalysisResponses ??= new string[analysisList.Count];
                    var flags = ExpireOutputFlags ??= new bool[analysisList.Count];
                    var tasks = new List<Task>();
                    for (int i = 0; i < analysisList.Count; i++)
                    {
                        var taskId = i + 1;
                        var parameterIndex = i;
                        // The tasks are never awaited, so this solve returns right away and sets
                        // no outputs; results appear only through the later Callback solves.
                        tasks.Add(Task.Run(async () =>
                        {
                            try
                            {
                                await analysisList[parameterIndex].ExecuteAsyncWithRetry(Client.Instance, 3, 60000);
                                // Results and flags are written on the UI thread, and every
                                // completion schedules its own Callback 5 ms ahead, so several
                                // finishing analyses can each trigger a publish.
                                RhinoApp.InvokeOnUiThread(() =>
                                {
                                    RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Completed!");
                                    results[parameterIndex] = AnalysisResult.FromAnalysis(analysisList[parameterIndex]);
                                    // A non-null response is what the publish branch checks before
                                    // setting this output.
                                    responses[parameterIndex] = "responseData";
                                    flags[parameterIndex] = true;
                                    OnPingDocument().ScheduleSolution(5, Callback);
                                });
                            }
                            catch (Exception ex)
                            {
                                // A failure is only logged; its result, response and flag are left
                                // untouched, so the output keeps whatever it held before.
                                RhinoApp.InvokeOnUiThread(() =>
                                {
                                    RhinoApp.WriteLine($"\n\n{ex.ToString()}\n\n");
                                    RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Failed!");
                                });
                            }
                        }));
                        RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Started!");
                    }
                }
                // Setting data on the output branches
                else if (AnalysisResponses != null)
                {
                    for (int i = 0; i < OutputCount; i++)
                    {
                        if (AnalysisResponses[i] != null)
                            DA.SetData(i, ProperResults[i]);
                    }
                }
            }
            else
            {
                // With a null list, the scheduled maintenance skips the rebuild and only raises
                // OnParametersChanged, so the existing outputs stay as they are.
                CurrentAnalysisList = null;
                VariableParameterMaintenance();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter Project failed to collect data");
            }
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;

        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;

        /// <summary>
        /// Builds a non-renamable generic item output named after the analysis at the index. It
        /// returns null for the input side, an empty or null list, or a null analysis.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output &&
                CurrentAnalysisList != null &&
                CurrentAnalysisList.Count > 0 &&
                index <= CurrentAnalysisList.Count)
            {
                BaseAnalysis analysis = CurrentAnalysisList[index];
                if (analysis != null)
                {
                    var param = new Param_GenericObject();
                    param.Name = analysis.DisplayName;
                    param.NickName = analysis.DisplayName;
                    param.Description = analysis.DisplayName;
                    param.MutableNickName = false;
                    param.Access = GH_ParamAccess.item;
                    return param;
                }
            }
            return null;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        /// <summary>
        /// Output changes are made inside a scheduled-solution callback rather than during the
        /// solve that asked for them. The callback disconnects and removes every output, then
        /// creates one output per analysis with fresh all-false expire flags.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (OnPingDocument() != null)
                OnPingDocument().ScheduleSolution(5, _callback =>
                {
                    if (CurrentAnalysisList != null && CurrentAnalysisList.Count > 0 && CurrentAnalysisList[0] != null)
                    {
                        // Iterating backwards keeps the remaining indexes valid while outputs are
                        // unregistered.
                        for (var i = Params.Output.Count - 1; i >= 0; i--)
                        {
                            var param = Params.Output[i];
                            // Sources are cleared on every recipient so the downstream parameters
                            // drop their wires to the output being removed.
                            for (var j = 0; j < param.Recipients.Count; j++)
                                param.Recipients[j].Sources.Clear();
                            param.Recipients.Clear();
                            Params.UnregisterOutputParameter(param);
                        }

                        Params.Output.Clear();
                        ExpireOutputFlags = Array.Empty<bool>();
                        ExpireOutputFlags = new bool[CurrentAnalysisList.Count];
                        for (var i = 0; i < CurrentAnalysisList.Count; i++)
                        {
                            var param = CreateParameter(GH_ParameterSide.Output, i);
                            Params.RegisterOutputParam(param);
                            ExpireOutputFlags[i] = false;
                        }
                    }
                    Params.OnParametersChanged();
                });
        }

        /// <summary>
        /// Checks if the output parameters should be reloaded based on the current analysis list.
        /// </summary>
        private bool ShouldOutputParamsBeReloaded(List<BaseAnalysis> analysisList)
        {
            // Example: outputs named A, B, C against analyses A, B, D trigger a reload at index 2;
            // a null analysis also forces one.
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

        /// <summary>
        /// Flips auto-refresh and expires the component so the new setting takes effect in the next
        /// solve.
        /// </summary>
        public void OnAutoRefreshMenuItemClicked(object sender, EventArgs args)
        {
            _autoRefresh = !_autoRefresh;
            ExpireSolution(false);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            try
            {
                menu.Items.Add(_autoRefreshMenuItem);
                // The item shows the current auto-refresh state but is disabled, so it cannot be
                // toggled from this menu.
                _autoRefreshMenuItem.Checked = _autoRefresh;
                _autoRefreshMenuItem.Enabled = false;
                _autoRefreshMenuItem.ToolTipText = "Feature Unavailable";
            }
            catch (Exception)
            {
            }
            finally
            {
                // The base menu items are appended even if adding the custom item throws.
                base.AppendAdditionalMenuItems(menu);
            }
        }
    }

    /// <summary>
    /// Custom attributes for specific GH components for simulation use cases.
    /// Rendering a custom button which can be used to run simulations.
    /// </summary>
    public class MELREZA_RunSimulations_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Set by a left press on the Run button and cleared after a release on it has triggered
        /// the run; it picks the grey palette.
        /// </summary>
        private bool _isPressed;
        private RectangleF _buttonBounds = RectangleF.Empty;

        public MELREZA_RunSimulations_Attributes(GH_Component owner) : base(owner)
        {
        }

        /// <summary>
        /// Unlike the update-button attributes, this layout always adds the 30-unit strip, whatever
        /// component owns it.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            var rec0 = GH_Convert.ToRectangle(Bounds);
            rec0.Height += 30;

            var rec1 = rec0;
            rec1.Y = rec1.Bottom - 30;
            rec1.Height = 30;
            rec1.Inflate(-5, -5);

            Bounds = rec0;
            _buttonBounds = rec1;

        }

        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Drawn on the Objects channel, after the base component body has been rendered.
            if (channel == GH_CanvasChannel.Objects)
            {
                var button = GH_Capsule.CreateTextCapsule(_buttonBounds, _buttonBounds, _isPressed ? GH_Palette.Grey : GH_Palette.Black, "Run", 5, 0);
                button.Render(graphics, Selected, Owner.Locked, false);
                button.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var component = Owner as MELREZA_RunSimulations_AsyncComponent;
            // While the owner reports Running, presses go to the base handling, so the button
            // cannot be pressed.
            if (component != null && component.CommandState == CommandState.Running)
            {
                return base.RespondToMouseDown(sender, e);
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
            {
                _isPressed = true;
                sender.Refresh();
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var component = Owner as MELREZA_RunSimulations_AsyncComponent;
            if (component != null && component.CommandState == CommandState.Running)
            {
                return base.RespondToMouseUp(sender, e);
            }

            // A release counts only after a press that started on the button, when it ends inside
            // the button with the left mouse button.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation) && _isPressed)
            {
                if (Owner is MELREZA_RunSimulations_AsyncComponent runSimulationComponentAsync)
                {
                    RhinoApp.InvokeOnUiThread(new Action(() =>
                    {
                        runSimulationComponentAsync._buttonPressed = true;
                        runSimulationComponentAsync.ExpireSolution(true);
                        _isPressed = false;
                        sender.Refresh();
                    }));
                }
                else
                {
                    // The same attributes serve a MELREZA_RunSimulations_Component owner, setting
                    // its _buttonPressed flag and expiring it in the same way.
                    if (Owner is MELREZA_RunSimulations_Component runSimulationComponent)
                    {
                        RhinoApp.InvokeOnUiThread(new Action(() =>
                        {
                            runSimulationComponent._buttonPressed = true;
                            runSimulationComponent.ExpireSolution(true);
                            _isPressed = false;
                            sender.Refresh();
                        }));
                    }
                }
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }
    }
}
