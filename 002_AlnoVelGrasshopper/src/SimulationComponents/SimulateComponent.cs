/*
 * Runs a list of analyses one after another on the calling thread and outputs their results as a
 * single list. A solve reads the analyses, drops nulls and, when Auto-update is on, runs them
 * before outputting each Result. The context menu adds Force Run, which executes every analysis
 * whatever its status, and an Auto-update toggle. Both act through OnButtonPressed, and a press
 * re-solves the component so the new results reach the output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using AlnoVel.Core.Elements;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AlnoVel.Grasshopper.SimulationComponents
{
    public class SimulateComponent : GH_Component
    {


        public SimulateComponent()
          : base("SimulateOne", "ctSimulateOne", "Use this component to execute a simulation", "alnovel", "03 Simulation")
        {

        }

        /// <summary>
        /// Set by each solve that gets past authentication; the menu and OnButtonPressed work on
        /// the list from the last such solve.
        /// </summary>
        List<BaseAnalysis> Analyses { get; set; }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Core.Assets.GetImage(Core.Assets.NamedAssets.RunSimulationIcon24);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("7C5B7ED1-2BCB-444D-8ED5-90412CAC161D"); }
        }

        /// <summary>
        /// When set, every solve with analyses runs them before producing output.
        /// </summary>
        private bool autoUpdate = false;
        /// <summary>
        /// Set by Force Run and cleared by the OnButtonPressed call it makes.
        /// </summary>
        private bool forceRun = false;

        public override void CreateAttributes()
        {
            m_attributes = new SimulateComponentAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int analyses = pManager.AddGenericParameter("Analysis", "A", "Analysis collection to run", GH_ParamAccess.list);
            Params.Input[analyses].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Result", "R", "Analysis Result.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {



            Message = string.Empty;

            // Returns before Analyses is replaced, so a failed check keeps the previous list for
            // the menu.
            if (!GrasshopperClient.Instance.IsAuthenticated())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Authentication Failed!");
                return;
            }

            Analyses = new List<BaseAnalysis>();
            // A single null item counts as no input, and the component then outputs nothing.
            if (!DA.GetDataList(0, Analyses) || Analyses.Count == 0 || (Analyses.Count == 1 && Analyses[0] == null))
            {
                return;
            }
            // Null items among the analyses are left out, so that each result has an analysis.
            Analyses.RemoveAll(a => a == null);

            if (autoUpdate)
            {
                Message = "Auto Update";
                // Runs with a null sender, so OnButtonPressed does not expire the component; the
                // results are output just below in this same solve.
                OnButtonPressed(null, EventArgs.Empty);
            }

            // Emits one Result per remaining analysis, in input order, whatever its status.
            DA.SetDataList(0, from analysis in Analyses select analysis.Result);

        }



        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // The items are enabled only after a solve has left at least one analysis. Any
            // exception while building them is swallowed, and finally still adds the base items.
            try
            {
                menu.Items.Add(new ToolStripSeparator());

                ToolStripMenuItem forceRunMenuItem =
                    new ToolStripMenuItem("Force Run", null, (object s, EventArgs e) =>
                    {
                        forceRun = true;
                        OnButtonPressed(s, e);
                    });
                forceRunMenuItem.Enabled = Analyses.Count > 0;
                menu.Items.Add(forceRunMenuItem);

                ToolStripMenuItem autoUpdateMenuItem =
                    new ToolStripMenuItem("Auto-update", null, (object s, EventArgs e) =>
                    {
                        // Toggling re-solves at once, so switching Auto-update on runs the
                        // analyses right away.
                        autoUpdate = !autoUpdate;
                        this.ExpireSolution(true);
                    });
                autoUpdateMenuItem.Enabled = Analyses.Count > 0;
                autoUpdateMenuItem.Checked = autoUpdate;
                menu.Items.Add(autoUpdateMenuItem);
            }
            catch (Exception)
            { }
            finally
            {
                base.AppendAdditionalMenuItems(menu);
            }

        }

        /// <summary>
        /// Blocks the calling thread until each analysis finishes, one after another; any exception
        /// stops the remaining analyses. A press (button or menu) has a sender; the auto-update call
        /// from SolveInstance has none.
        /// </summary>
        internal void OnButtonPressed(object sender, EventArgs args)
        {
            try
            {
                if (Analyses.Count == 0) return;

                bool statusChanged = false;
                // Force Run applies to every analysis of this press only.
                bool force = forceRun;
                forceRun = false;
                int id = 1;
                foreach (BaseAnalysis analysis in Analyses)
                {
                    // Force Run executes each analysis whatever its status, including completed
                    // ones that would otherwise only restore.
                    if (force)
                    {
                        statusChanged = true;
                        RhinoApp.WriteLine($"<{id}> Starting {analysis.DisplayName} ...");
                        // Running the work on the thread pool keeps its awaits off the caller's
                        // synchronization context, so blocking with GetResult does not wait on the
                        // blocked thread itself.
                        Task.Run(async () =>
                        {
                            await analysis.ExecuteAsync(3, 200_000);
                        }).GetAwaiter().GetResult();
                        RhinoApp.WriteLine($"<{id}> Completed {analysis.DisplayName}!");
                    }
                    else
                    {
                        // Without force, the same status choice as the async component applies;
                        // any other status is skipped and leaves statusChanged alone.
                        switch (analysis.Status)
                        {
                            case Core.Settings.ExecutionStatus.NONE:
                            case Core.Settings.ExecutionStatus.READY:
                            case Core.Settings.ExecutionStatus.FAILED:
                                statusChanged = true;
                                RhinoApp.WriteLine($"<{id}> Starting {analysis.DisplayName} ...");
                                Task.Run(async () =>
                                {
                                    await analysis.ExecuteAsync(3, 200_000);
                                }).GetAwaiter().GetResult();
                                RhinoApp.WriteLine($"<{id}> Completed {analysis.DisplayName}!");
                                break;
                            case Core.Settings.ExecutionStatus.COMPLETED:
                                statusChanged = true;
                                RhinoApp.WriteLine($"<{id}> Restoring {analysis.DisplayName} ...");
                                Task.Run(async () =>
                                {
                                    await analysis.RestoreResultsAsync();
                                }).GetAwaiter().GetResult();
                                RhinoApp.WriteLine($"<{id}> Completed {analysis.DisplayName}!");
                                break;
                            default:
                                break;
                        }
                    }
                    // Counts skipped analyses too, so tags match list positions: with the second
                    // of three EXECUTING, the logs show <1> and <3>.
                    id++;
                }

                if (statusChanged && sender != null)
                {
                    // Re-solving reads the updated results. The auto-update call outputs them in
                    // the solve that made it, so it does not expire and run the analyses again.
                    this.ExpireSolution(true);
                }
            }
            catch (Exception e)
            {
                // An exception from any analysis lands here and leaves the rest unrun, with no
                // re-solve.
                RhinoApp.WriteLine("Analysis Aborted. " + e.Message);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Some analyses were not completed.");
            }
        }
    }

}
