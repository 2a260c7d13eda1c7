/*
 * Updates a remote project's analysis settings and geometry from Grasshopper inputs, then outputs
 * the project's analyses. A solve checks authentication and reads the inputs. It then checks each
 * analysis against the client's current project and rejects repeats of single-instance types.
 * Updates are sent only when the Update input, the _updateButtonPressed flag or the auto-update
 * toggle is set. After an update the project is fetched again and stored as the client's current
 * project; otherwise the loaded project is reused when its UUID matches. Service calls are awaited
 * synchronously by blocking on Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Analysis.Assemblage;
using AlnoVel.Core.Analysis.Heatstress;
using AlnoVel.Core.Analysis.Thermalcomfort;
using AlnoVel.Core.Properties;
using AlnoVel.Core.Simulation;
using AlnoVel.Core.Utility;
using System.Threading.Tasks;

namespace AlnoVel.Grasshopper.AccountComponents
{
    public class MELREZA_UpdateProject_Component : GH_Component
    {

        /// <summary>
        /// Internal so code outside this class can raise it; SolveInstance clears it at the end of
        /// every solve, so one raise drives at most one update.
        /// </summary>
        internal bool _updateButtonPressed = false;
        /// <summary>
        /// Toggled from the context menu; while true, every solve sends updates without the Update
        /// input being set.
        /// </summary>
        internal bool _autoUpdate = false;
        /// <summary>
        /// One instance is created here and re-added on each menu build, so its Checked state can
        /// be refreshed from _autoUpdate.
        /// </summary>
        private ToolStripMenuItem _autoUpdateMenuItem;

        /// <summary>
        /// Kept across solves, so a later solve without an update can still output this project's
        /// analyses while the id matches.
        /// </summary>
        Project _project;

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public MELREZA_UpdateProject_Component()
          : base("MELREZA_UpdateProject", "MELREZA_UpdateProject",
              "Use this component to Update existing project's Geometry or Analyses.\nNote: Input provided COMPLETELY OVERWRITES existing geometry / analyses values.",
              "AlnoVel", "01 Account")
        {
            _autoUpdateMenuItem = new ToolStripMenuItem("Auto Update", null, OnAutoUpdateMenuItemClicked);
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("11731097-4B0A-416B-B85D-AC7B8670069B"); }
        }

        protected override System.Drawing.Bitmap Icon => AlnoVel.Core.Utility.Helpers.GetBitmap(Resources.Icon_EditProject_24x24);


        public override void CreateAttributes()
        {
            m_attributes = new MELREZA_UpdateProject_Attributes(this);
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ProjectId", "P", "", GH_ParamAccess.item);
            // Inputs land at indices 0 to 3, which SolveInstance reads by number; Analyses and
            // Geometry are optional so a solve can run with only an id.
            int index = -1;
            index = pManager.AddGenericParameter("Analyses", "A", "", GH_ParamAccess.list);
            Params.Input[index].Optional = true;
            index = pManager.AddMeshParameter("Geometry", "G", "", GH_ParamAccess.list);
            Params.Input[index].Optional = true;
            pManager.AddBooleanParameter("Update", "U", "", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
             pManager.AddGenericParameter("Analyses", "A", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Stops before any input is read when the client holds no tokens.
            if(!Client.Instance.HasTokens())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Authentication Failed!");
                return;
            }

            string projectId = string.Empty;
            List<BaseAnalysis> analysisList = new List<BaseAnalysis>();
            List<Mesh> geometryList = new List<Mesh>();

            // Without a project id the solve returns and the output stays empty.
            if (!DA.GetData(0, ref projectId))
                return;

            // GetDataList returns false when the optional input has no data, which skips the
            // matching update below.
            var hasAnalyses = DA.GetDataList(1, analysisList);
            var hasGeometry = DA.GetDataList(2, geometryList);
            bool update = false;
            DA.GetData(3, ref update);

            bool updatePerformed = false;

            // Throws FormatException when the id text is not a GUID.
            Guid projectGUID = new Guid(projectId);
            var HasErrors = false;
            Client.Instance.ReadSettingsFromFile();

            // Check availability of Analyses for this project
            foreach (var item in analysisList)
            {
                // Each analysis is checked before the solve stops, so every unavailable one gets
                // its own error message.
                if (!Client.Instance.CurrentProject.CanAddAnalysis2(Client.Instance, item))
                {
                    HasErrors = true;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, item.DisplayName + " is not available for the loaded project.");
                }
            }
            if (HasErrors)
                return;

            // Types allowed at most once in the input list; any other type may repeat.
            var uniqueAnalysisTypes = new string[]
            {
                "heat-stress",
                "cold-stress",
                "thermal-comfort"
            };

            var currentAnalysis = new HashSet<string>();
            HasErrors = false;

            foreach (var item in analysisList)
            {
                // Example: inputs heat-stress, heat-stress, X, X report one error for the second
                // heat-stress, while the repeated X passes.
                if (uniqueAnalysisTypes.Contains(item.Type) && currentAnalysis.Contains(item.Type))
                {
                    HasErrors = true;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, item.DisplayName + " already exists.");
                }
                else
                    currentAnalysis.Add(item.Type);
            }

            if (HasErrors)
                return;


            // Any one of the three triggers is enough, but settings are sent only when the
            // Analyses input had data.
            if (hasAnalyses && (_updateButtonPressed || _autoUpdate || update))
            {
                updatePerformed = true;
                Task.Run(async () => await Commands.UpdateAnalysisSettingsInProjectAsync(Client.Instance, projectGUID, analysisList))
                    .GetAwaiter()
                    .GetResult();

            }

            if (hasGeometry)
            {
                if ((_updateButtonPressed || _autoUpdate || update))
                {
                    updatePerformed = true;
                    // Meshes are converted with the argument 3; Select is deferred, so conversion
                    // happens when the sequence is enumerated.
                    var geometries = geometryList.Select(m => Utility.Converters.RhinoMeshToDotBimMesh(m, 3));
                    Task.Run(async () => await Commands.UpdateGeometriesInProjectAsync(Client.Instance, projectGUID, geometries))
                        .GetAwaiter()
                        .GetResult();
                }
            }

            // Cleared whether or not an update was sent, so a press counts for this solve only.
            if (_updateButtonPressed)
                _updateButtonPressed = false;

            if (updatePerformed)
            {
                // Perform second async call to making sure that the project is updated.
                _project = GetLatestProject(projectGUID);
                // Later availability checks in SolveInstance read this refreshed project.
                Client.Instance.CurrentProject = _project;
            }
            else
            {
                // With no update and no loaded project the solve ends without setting the output.
                if (Client.Instance.CurrentProject == null)
                    return;

                // Use the analysis in the loaded project
                if (projectGUID == Client.Instance.CurrentProject.UUID && !Client.Instance.CurrentProject.IsPlaceholder)
                    _project = Client.Instance.CurrentProject;
                // A project kept from an earlier id is dropped, so no other project's analyses
                // are output.
                else if (_project?.UUID != projectGUID)
                    _project = null;
            }


            // Always provide the current analysis that is in the current Project
            DA.SetDataList(0, _project?.Analyses.Values.ToList());
        }

        /// <summary>
        /// Blocks the calling thread until GetProjectAsync finishes and returns its project.
        /// </summary>
        public Project GetLatestProject(Guid projectId)
        {
            Project project = null;
            Task.Run(async () => project = await Commands.GetProjectAsync(Client.Instance, projectId))
                .GetAwaiter()
                .GetResult();

            return project;
        }

        public  void OnAutoUpdateMenuItemClicked(Object sender, EventArgs args)
        {
            // Re-solves at once, so turning auto-update on applies the current inputs straight
            // away.
            _autoUpdate = !_autoUpdate;
            ExpireSolution(true);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            try
            {
                // The same item instance is added on every menu build, with its check mark synced
                // to the flag.
                menu.Items.Add(_autoUpdateMenuItem);
                _autoUpdateMenuItem.Checked = _autoUpdate;

                menu.Items.Add("Create Snapshot", null, OnCreateSnapshotClicked);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs in finally, so the base items are appended even when adding the custom
                // items throws.
                base.AppendAdditionalMenuItems(menu);
            }
        }

        public void OnCreateSnapshotClicked(Object sender, EventArgs args)
        {
            // Captured by the lambda, written on the worker task and read after GetResult returns.
            string timeStamp = string.Empty;
            bool created = false;
            Task.Run(async () =>
            {
                try
                {
                   timeStamp = await _project.CreateSnapshotAsync(Client.Instance, "New Snapshot", "");
                   created = true;
                }
                catch(Exception ex)
                {
                    // The failure is shown on the UI thread, and created stays false, so no
                    // success dialog follows.
                    RhinoApp.InvokeOnUiThread(new Action(() => 
                    {
                        Dialogs.ShowMessage(ex.Message, "Create Snapshot Error");
                    }));
                }
                

            }).GetAwaiter().GetResult();

            // successfully created snapshot.
            if (created)
                Dialogs.ShowMessage($"Snapshot created successfully!", "AlnoVel");
        }
    }
}
