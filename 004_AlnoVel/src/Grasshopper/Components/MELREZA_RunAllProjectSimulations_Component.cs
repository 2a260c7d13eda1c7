/*
 * A Grasshopper component that takes one Project and exposes one string output per analysis it
 * holds, rebuilding those outputs whenever the analysis count or display names change. When the
 * button flag is set, the next solve launches every analysis on background tasks. Each finished
 * task stores its response, marks its output flag and schedules a solution on the UI thread. Later
 * solves copy the stored responses to the outputs, and the ExpireDownStreamObjects override
 * expires only the flagged outputs. CurrentProject, AnalysisResponses and ExpireOutputFlags are
 * shared by index across these steps, so all three follow the order of Analyses.Values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using Rhino;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_RunAllProjectSimulations_Component : GH_Component, IGH_VariableParameterComponent
    {
        #region menu items

        /// <summary>
        /// Built once in the constructor and re-added each time the context menu opens, with its
        /// check mark synced to _autoRefresh.
        /// </summary>
        private ToolStripMenuItem _autoRefreshMenuItem;

        #endregion

        #region fields

        internal bool _shouldExpire;
        /// <summary>
        /// Read and cleared by SolveInstance; while it is true and the outputs already match the
        /// project, the next solve starts the analyses instead of publishing results.
        /// </summary>
        internal bool _buttonPressed;
        /// <summary>
        /// Toggled by the AutoRefresh menu item, which also expires the component so it solves
        /// again.
        /// </summary>
        internal bool _autoRefresh;
        /// <summary>
        /// Drawn with false colors by the preview methods whenever it is not null.
        /// </summary>
        private Rhino.Geometry.Mesh _mesh;
        private CommandState _state;
        /// <summary>
        /// Surfaced by SetComponentState: reported as an error message on failure, returned to the
        /// caller on success.
        /// </summary>
        private string _response = string.Empty;

        #endregion

        public MELREZA_RunAllProjectSimulations_Component() : base("MELREZA_RunAllProjectSimulations", "RunAllProjectSimulations", "Use this component ot run simulations.", "AlnoVel", "03 Simulation")
        {
            _autoRefreshMenuItem = new ToolStripMenuItem("AutoRefresh", null, OnAutoRefreshMenuItemClicked);
        }

        #region properties

        /// <summary>
        /// One slot per analysis, indexed like Params.Output; a slot stays null until its analysis
        /// finishes, and the array is replaced whenever the outputs are rebuilt.
        /// </summary>
        public string[] AnalysisResponses { get; set; }

        public Project PreviourProject { get; set; }

        public Project CurrentProject { get; set; }

        protected override Bitmap Icon => Helpers.GetBitmap(AlnoVel.Core.Properties.Resources.Icon_RunBatchSimulation_24x24);

        public override Guid ComponentGuid => new Guid("66D7FFDC-ADFE-4774-BDB9-60DF8DD124E2");

        public CommandState CommandState => _state;

        /// <summary>
        /// True only when a project is set and it has exactly one output per analysis; with no
        /// project the null-conditional comparison yields false.
        /// </summary>
        public bool IsIOReady => CurrentProject?.Analyses.Count == Params.Output.Count;

        #endregion

        #region outputs

        public int OutputCount
        {
            get 
            {
                // Returns -1 when outputs and analyses disagree, so loops bounded by this count
                // run zero times.
                if (!IsIOReady)
                {
                    return -1;
                }

                return CurrentProject.Analyses.Count; 
            }
        }
        /// <summary>
        /// One flag per output, set when a new response arrives and cleared once that output has
        /// been expired.
        /// </summary>
        public bool[] ExpireOutputFlags { get; set; }

        #endregion

        #region IGH_VariableParameterComponent members

        /// <summary>
        /// Outputs are created only by VariableParameterMaintenance, so users cannot add or remove
        /// parameters by hand.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        /// <summary>
        /// Checks wether a parameter can be removed
        /// </summary>
        /// <param name="side">The side (left input or right output) on which the parameter lies.</param>
        /// <param name="index">The positional index of the parameter being edited.</param>
        /// <returns></returns>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        /// <summary>
        /// Creates a parameter in the desired side.
        /// </summary>
        /// <param name="side">The side (left input or right output) on which the parameter should be created.</param>
        /// <param name="index">The index for the new parameter.</param>
        /// <returns></returns>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {            
            // Only output parameters are built, and only for a real project; each takes the
            // analysis display name, which ShouldOutputParamsBeReloaded later compares by
            // position. Every other case returns null.
            if (side == GH_ParameterSide.Output && CurrentProject != null && !CurrentProject.IsPlaceholder && index <= CurrentProject.Analyses.Count)
            {
                // Position follows the order of Analyses.Values, the same order used for responses
                // and flags.
                var analysis = CurrentProject.Analyses.Values.ToList()[index];
                return new Param_String
                {
                    Name = analysis.DisplayName,
                    NickName = analysis.DisplayName,
                    Description = analysis.DisplayName,
                    MutableNickName = false,
                    Access = GH_ParamAccess.item
                };
            }

            return null;
        }

        /// <summary>
        /// Destroys an existing parameter in the desired side.
        /// </summary>
        /// <param name="side">The side (left input or right output) on which the parameter lies.</param>
        /// <param name="index">The positional index of the parameter that must be removed.</param>
        /// <returns></returns>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Performs the necessary actions to update a variable parameters state (i.e. rename parameters)
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (OnPingDocument() == null)
            {
                return;
            }

            // Parameters cannot be changed during a running solution, so the rebuild runs in a
            // callback ahead of a new solution scheduled 5 ms later.
            OnPingDocument().ScheduleSolution(5,
            delegate (GH_Document _callback)
            {
                // With no project or a placeholder, the existing outputs are left in place and
                // only OnParametersChanged is raised.
                if (CurrentProject != null && !CurrentProject.IsPlaceholder)
                {
                    // Removing from the end keeps the remaining indices valid; clearing Recipients
                    // first drops the wires to downstream components.
                    for (var i = Params.Output.Count - 1; i >= 0; i--)
                    {
                        var param = Params.Output[i];
                        param.Recipients.Clear();

                        Params.UnregisterOutputParameter(param);
                    }
                    Params.Output.Clear();

                    ExpireOutputFlags = Array.Empty<bool>();
                    // Fresh flags, all false, sized to the new output count.
                    ExpireOutputFlags = new bool[CurrentProject.Analyses.Count];

                    // Outputs are registered in analysis order, e.g. three analyses give outputs
                    // 0, 1 and 2 named after them.
                    for (var i = 0; i < CurrentProject.Analyses.Count; i++)
                    {
                        var param = CreateParameter(GH_ParameterSide.Output, i);
                        Params.RegisterOutputParam(param);
                        ExpireOutputFlags[i] = false;
                    }
                }

                Params.OnParametersChanged();
            });
        }
        #endregion
        public override void CreateAttributes()
        {
            m_attributes = new MELREZA_RunAllProjectSimulations_Attributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int index = pManager.AddGenericParameter("Project", "P", "Project to simulate / execute", GH_ParamAccess.item);
            Params.Input[index].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            return;
        }

        #region methods

        /// <summary>
        /// Consumes the current state: sets the component message, reports _response as an error on
        /// failure, and resets the state to Prerequisites_Not_Met so each outcome is shown once.
        /// Only Execution_OK returns _response; every other state returns an empty string.
        /// </summary>
        public string SetComponentState()
        {
            switch (_state)
            {
                case CommandState.Idle:
                case CommandState.Prerequisites_Not_Met:
                case CommandState.Executing_On_Seperate_Thread:
                default:
                    Message = "Inactive";
                    _state = CommandState.Prerequisites_Not_Met;
                    return string.Empty;

                case CommandState.Execution_With_Errors:
                    Message = "ERROR!";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _response);
                    _state = CommandState.Prerequisites_Not_Met;
                    return string.Empty;

                case CommandState.Execution_OK:
                    Message = "Complete!";
                    _state = CommandState.Prerequisites_Not_Met;
                    return _response;
            }
        }

        /// <summary>
        /// Reports an error and returns false when more than one source feeds the Project input;
        /// returns true otherwise.
        /// </summary>
        private bool HandleComponentIO()
        {
            if (this.Params.Input != null)
            {
                if (this.Params.Input[0].SourceCount > 1)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connect a single Project object");
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region heavy lifting 

        /// <summary>
        /// Replaces the default expiry of all downstream objects: only outputs whose flag is set
        /// are expired and their flags cleared, so wires from analyses with no new response keep
        /// their data. Nothing happens until outputs match the project.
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
            // Adds a remark but does not stop the solve when no tokens are present.
            if (!Client.Instance.HasTokens())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Authentication Failed!");
            }
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Scheduled after each finished analysis; if any output flag is set it expires this
        /// component, so the pending solution runs SolveInstance again and publishes the stored
        /// responses.
        /// </summary>
        public void Callback(GH_Document doc)
        {
            var expire = false;
            foreach (var flag in ExpireOutputFlags)
            {
                if (flag)
                {
                    expire = true;
                    break;
                }
            }

            if (expire)
            {
                this.ExpireSolution(false);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // More than one source is rejected before any state is touched.
            if (Params.Input[0].SourceCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter Project can have only one source");
                return;
            }

            // Gap logic is disabled so outputs not set in this solve are not padded with empty
            // items.
            DA.DisableGapLogic();
            Message = string.Empty;

            Project project = null;

            // A missing input, failed conversion or placeholder project falls to the final else,
            // which clears CurrentProject.
            if (DA.GetData(0, ref project) && !project.IsPlaceholder)
            {
                if (project.Analyses.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Project has no analyses configured!");
                    return;
                }

                CurrentProject = project;

                // A new project, or one whose analysis names changed, only rebuilds outputs and
                // resets responses here; the analyses run on a later solve.
                if (ShouldOutputParamsBeReloaded(CurrentProject.Analyses.Values.ToList()))
                {
                    AnalysisResponses = new string[CurrentProject.Analyses.Count];
                    VariableParameterMaintenance();
                }
                else
                {
                    // The flag is cleared before launching so a re-solve does not start the
                    // analyses twice.
                    if (_buttonPressed)
                    {
                        _buttonPressed = false;

                        var analysisList = CurrentProject.Analyses.Values.ToList();

                        var tasks = new List<Task>();

                        for (int i = 0; i < analysisList.Count; i++)
                        {
                            // Copied into locals because the for-loop variable is shared by all
                            // iterations and each lambda needs its own index. taskId is one-based
                            // for the log, e.g. index 0 logs as Analysis 1.
                            var parameterIndex = i;
                            var taskId = i + 1;

                            tasks.Add(
                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        // Runs on a pool thread with the current access token and
                                        // 60000 as the second argument.
                                        var responseData = await analysisList[parameterIndex].RunAsync(Client.Instance.AccessToken, 60000);

                                        // Component state is written only inside this action,
                                        // which runs on the UI thread through InvokeOnUiThread.
                                        Action action = () =>
                                        {
                                            RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Completed!");

                                            AnalysisResponses[parameterIndex] = responseData;
                                            ExpireOutputFlags[parameterIndex] = true;

                                            // Each finished analysis schedules its own solution;
                                            // Callback then expires the component.
                                            OnPingDocument().ScheduleSolution(5, Callback);
                                        };

                                        RhinoApp.InvokeOnUiThread(action);
                                    }
                                    catch (Exception)
                                    {
                                        // A failed analysis is only logged; its response slot
                                        // stays null and its output is never set.
                                        Action action = () =>
                                        {
                                            RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Failed!");
                                        };

                                        RhinoApp.InvokeOnUiThread(action);
                                    }
                                })
                            );

                            // Logged as soon as the task is queued; SolveInstance returns without
                            // waiting for the tasks.
                            RhinoApp.WriteLine($"Analysis {taskId} ({analysisList[parameterIndex].DisplayName}) Started!");
                        }
                    }
                    else
                    {
                        // With no button press, stored responses are published; unfinished slots
                        // are skipped, and an OutputCount of -1 skips the loop entirely.
                        if (AnalysisResponses != null)
                        {
                            for (int i = 0; i < OutputCount; i++)
                            {
                                if (AnalysisResponses[i] != null)
                                {
                                    DA.SetData(i, AnalysisResponses[i]);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Clearing the project makes IsIOReady false, which turns off publishing and
                // selective expiry.
                CurrentProject = null;
                VariableParameterMaintenance();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Input parameter {nameof(Project)} failed to collect data");
                return;
            }
        }

        /// <summary>
        /// True when the output count or any output name differs by position from the analysis
        /// list; e.g. the same names in a new order also trigger a rebuild.
        /// </summary>
        private bool ShouldOutputParamsBeReloaded(List<BaseAnalysis> analysisList)
        {
            if (Params.Output.Count != analysisList.Count)
            {
                return true;
            }

            for (int i = 0; i < analysisList.Count; i++)
            {
                if (analysisList[i].DisplayName != Params.Output[i].Name)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region menu methods
        public void OnAutoRefreshMenuItemClicked(object sender, EventArgs args)
        {
            _autoRefresh = !_autoRefresh;
            this.ExpireSolution(false);
        }

        /// <summary>
        /// The finally block calls the base menu builder even when adding the item fails.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            try
            {
                menu.Items.Add(_autoRefreshMenuItem);
                _autoRefreshMenuItem.Checked = _autoRefresh;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                base.AppendAdditionalMenuItems(menu);
            }
        }
        #endregion

        #region display methods

        /// <summary>
        /// Wire preview reuses the mesh pass, so the mesh is drawn in both passes.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            DrawViewportMeshes(args);
        }
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (_mesh != null)
            {
                args.Display.DrawMeshFalseColors(this._mesh);
            }
            base.DrawViewportMeshes(args);
        }
        #endregion
    }
}
