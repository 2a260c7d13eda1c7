/*
 * Selects an AlnoVel project by id and, when triggered, downloads it and adds parameters holding
 * its analyses and meshes. Each solve requires client tokens and then handles the Create flag by
 * opening the browser. If no id is connected, it adds a value list of the user's projects and
 * outputs the last loaded id. With an id connected, a true Load input, the attribute's Load button
 * or auto refresh loads the project: it becomes the client's current project, its geometries
 * become meshes, and GenerateParamComponents fills parameters that recompute after the solve.
 * While auto refresh is on, the attributes hide their buttons.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using Helpers = AlnoVel.Grasshopper.Utility.Helpers;
using CoreHelpers = AlnoVel.Core.Utility.Helpers;
using Converters = AlnoVel.Grasshopper.Utility.Converters;
using AlnoVel.Core.Exceptions;
using Rhino;
using Rhino.Geometry.Collections;
namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_Project_Component : GH_Component
    {
        /// <summary>
        /// Last id parsed from the input. It is output when no id is connected, and stays
        /// Guid.Empty until one has been.
        /// </summary>
        internal Guid _loadedProjectId = Guid.Empty;
        private Project? _loadedProject;
        private List<Mesh>? _loadedProjectGeometry;

        public Guid CurrentProjectId { get; set; } = Guid.Empty;
        internal bool _justCreated = false;
        internal bool _autoRefresh = false;
        internal bool _loadButtonPressed = false;
        /// <summary>
        /// Set by the Create button in the attributes and cleared on the next solve.
        /// </summary>
        internal bool _createButtonPressed = false;

        internal bool _shouldExpireDownStream = false;
        private ToolStripMenuItem _autoRefreshMenuItem;
        public MELREZA_Project_Component()
          : base("MELREZA_Project", "Project", "Use this component to load existing project, or create anew.", "AlnoVel", "01 Account") {
            _autoRefreshMenuItem = new ToolStripMenuItem("Auto Refresh", null, OnAutoRefreshMenuItemClicked);
        }

        protected override System.Drawing.Bitmap Icon => CoreHelpers.GetBitmap(Core.Properties.Resources.Icon_EditProject_24x24);
        public override Guid ComponentGuid => new Guid("48F0BE50-8EF5-4DDC-AD8B-67AF7949BDB8");

        private void EnsureValueList(Client client) {
            // Skips the value list entirely for an account with no projects.
            if (Client.Instance.CurrentUser.Projects.Length == 0) return;

            if (!Helpers.InputSourcesAreAValid(this, 0, 1, typeof(GH_ValueList))) {
                var valueList = Helpers.AddValueList(this, 0, "Projects", "Projects", "Select one Project", 150f);
                // Project names and ids are fetched as a pair and written together into the new
                // list.
                var (names, ids) = client.CurrentUser.GetProjectIdentifiers(false);
                Helpers.UpdateValueList(valueList, names, ids);
                // refresh the value list once the running solution has ended
                OnPingDocument().ScheduleSolution(5, _callback => valueList.ExpireSolution(false));
            }
        }

        private void DeleteValueList() {
            if (Params.Input[1].SourceCount > 0) {
                var sourceObject = Params.Input[0].Sources[0].Attributes.GetTopLevel.DocObject;
                OnPingDocument().RemoveObject(sourceObject, false);
            }
        }


        public override void CreateAttributes() {
            m_attributes = new MELREZA_Project_Attributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            var projectIdParam = pManager.AddGenericParameter("ProjectId", "Id", "Id of the project to load.", GH_ParamAccess.item);
            Params.Input[projectIdParam].Optional = true;

            var loadParam = pManager.AddBooleanParameter("Load", "L", "Trigger to load project", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("ProjectId", "P", "Current Project Id.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!Client.Instance.HasTokens())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Authentication Failed!");
                return;
            }
            // This is only a warning: the solve continues, so Create still works for an account
            // without projects.
            if (Client.Instance.CurrentUser.Projects.Length == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No projects exist!");
            }
            Message = String.Empty;

            string projectId = String.Empty;

            // Checked before the project id, so Create works with no id connected.
            if (_createButtonPressed) {
                _createButtonPressed = false;
                // The flag is cleared before the call, so one click opens the browser at most
                // once.
                Commands.CreateNewProjectViaDefaultBrowser();
            }

            // With nothing connected, a project value list is ensured and the previously loaded id
            // is output unchanged.
            if (!DA.GetData(0, ref projectId)) {
                EnsureValueList(Client.Instance as Client);
                DA.SetData(0, _loadedProjectId);
                return;
            }
            // Guid.Parse throws a FormatException on text that is not a GUID, which fails the
            // solve.
            _loadedProjectId = Guid.Parse(projectId);

            DA.SetData(0, projectId);
            if (_justCreated)
            {
                _justCreated = false;
                projectId = _loadedProjectId.ToString();
            }

            bool RefreshData = false;
            // && binds tighter than ||, so a true Load input, the button flag or auto refresh each
            // triggers a load. With auto refresh on, every solve downloads the project again.
            if (DA.GetData(1, ref RefreshData) && RefreshData || _loadButtonPressed || _autoRefresh) {
                // code to refresh project data in here
                _loadButtonPressed = false;
                _shouldExpireDownStream = true;
                // Storing the project on the client instance shares it beyond this component.
                Client.Instance.CurrentProject = Commands.GetProject(Client.Instance, new Guid(projectId));
                _loadedProject = Client.Instance.CurrentProject;
                Message = Client.Instance.CurrentProject.Name;
                _loadedProjectId = Guid.Parse(projectId);
                _loadedProjectGeometry = new List<Mesh>();
                foreach (var geometry in _loadedProject.Geometries) {
                    var mesh = Converters.GeometryContainerToRhinoMesh(geometry.Value);
                    // Merges coplanar faces within a 0.001 tolerance to cut the face count of each
                    // converted mesh.
                    mesh.MergeAllCoplanarFaces(0.001);
                    _loadedProjectGeometry.Add(mesh);
                    ClippingBox.Union(mesh.GetBoundingBox(false));
                }
                if (_loadedProject != null) {
                    GenerateParamComponents();
                }
            }
            DA.SetData(0, _loadedProjectId);
        }
        public void GenerateParamComponents() {
            Param_GenericObject? param = null;
            // Each block runs only for a non-empty collection, otherwise its variable stays null
            // and the scheduled callback skips it.
            if (_loadedProject.Analyses.Count > 0) {
                // generate analyses
                param = Helpers.AddDataParameter(this, 0, "Analysis List", "Analysis List", "List of analyses in project.", 30);
                param.IconDisplayMode = GH_IconDisplayMode.name;
                param.MutableNickName = false;

                foreach (var analysis in _loadedProject.Analyses.Values) {
                    // Each analysis is appended to the persistent data.
                    param.PersistentData.Append(new GH_ObjectWrapper(analysis));
                }
                param.ExpireSolution(false);
            }

            Param_Mesh? paramMesh = null;
            if (_loadedProject.Geometries.Count > 0) {
                paramMesh = Helpers.AddParamMesh(this, 0, "Geometry List", "Geometry List", "List of geometries in project", 25f);
                paramMesh.IconDisplayMode = GH_IconDisplayMode.name;
                paramMesh.MutableNickName = false;
                // These meshes are converted afresh from the project's containers, separate from
                // those built during the solve, so they have no coplanar-face merging.
                var meshes = _loadedProject.Geometries.Values.Select((d) => new GH_Mesh(Converters.GeometryContainerToRhinoMesh(d)));

                paramMesh.PersistentData.AppendRange(meshes);
                paramMesh.ExpireSolution(false);
            }

            var document = OnPingDocument();
            // The null check covers a component outside any document. Once the current solution
            // ends, the callback expires both parameters with recompute so their new data
            // propagates.
            document?.ScheduleSolution(5, delegate (GH_Document _callback) {
                param?.ExpireSolution(true);
                paramMesh?.ExpireSolution(true);
            });
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            try {
                menu.Items.Add(_autoRefreshMenuItem);
                // The tick reflects the current state each time the menu opens.
                _autoRefreshMenuItem.Checked = _autoRefresh;
            }
            catch (Exception _ex) {
                return;
            }
            finally {
                base.AppendAdditionalMenuItems(menu);
            }
        }

        public void OnAutoRefreshMenuItemClicked(object sender, EventArgs args) {
            _autoRefresh = !_autoRefresh;
            // Recomputes only when auto refresh turns on. Turning it off just marks the component
            // expired without starting a new solve.
            ExpireSolution(_autoRefresh);
        }
    }
}
