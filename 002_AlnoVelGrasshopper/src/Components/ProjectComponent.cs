/*
 * Lets a signed-in user pick one of their non-archived projects from a value list and outputs the
 * chosen id. On a button click it loads that project and adds output parameters holding its
 * analyses, building meshes, plants and coloured ground-material meshes. SolveInstance fills the
 * value list and copies the parsed id into the projectId field. The Load Project button drawn by
 * ProjectComponentAttributes, or the context menu, then reads that field. Loading finishes before
 * the output generators run, and they read GrasshopperClient.Instance.ActiveProject rather than
 * the stored id.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using AlnoVel.Core;
using AlnoVel.Core.Elements;
using AlnoVel.Geometry;
using AlnoVel.Grasshopper.Extensions;
using AlnoVel.Grasshopper.Goo;
using AlnoVel.Grasshopper.Params;
using AlnoVel.Models;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using GH_IO.Serialization;

namespace AlnoVel.Grasshopper.Components
{
    public class ProjectComponent : GH_Component
    {
        /// <summary>
        /// Stays Guid.Empty until SolveInstance parses an input id; OnPrimaryButtonPressed loads
        /// whatever id it holds at click time.
        /// </summary>
        private Guid projectId = Guid.Empty;
        private List<Mesh> vegetationMeshes = new List<Mesh>();

        // Public Constructor
        public ProjectComponent() : base("LoadProject", "ctProject", "", "alnovel", "01 Account") { }

        protected override Bitmap Icon => Core.Assets.GetImage(Core.Assets.NamedAssets.ProjectIcon24);

        /// <summary>
        /// Fixed identifier Grasshopper uses to match saved component instances to this type, so it
        /// must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("48F0BE50-8EF5-4DDC-AD8B-67AF7949BDB8");

        /// <summary>
        /// Builds the project picker on input 0, but only if InputSourceIsValid does not already
        /// report a value list there, so an existing list and the user's pick survive later
        /// solutions.
        /// </summary>
        private void InitializeInputs()
        {
            if (GrasshopperClient.Instance.ActiveUser.HasProjects)
            {
                if (!this.InputSourceIsValid(0, 1, typeof(GH_ValueList)))
                {
                    GH_ValueList list = this.AddValueList(0, "Projects", "Projects", "Select one Project", 150, 5);

                    int index = 0;
                    int selectedIndex = 0;
                    int offset = 0;
                    List<Tuple<string, string>> tupleList = new List<Tuple<string, string>>();

                    // selectedIndex must be a position in tupleList, which skips archived
                    // projects, so offset counts how many were skipped before i.
                    for (int i = 0; i < GrasshopperClient.Instance.ActiveUser.Projects.Length; i++)
                    {
                        var project = GrasshopperClient.Instance.ActiveUser.Projects[i];
                        if (!project.IsArchived)
                        {
                            var name = project.Name;
                            var id = $"{project.UUID}";
                            tupleList.Add(new Tuple<string, string>(name, id));

                            if (project.UUID == GrasshopperClient.Instance.ActiveProject?.UUID)
                            {
                                // index is always 0, so this is i - offset. Example: projects
                                // [archived, B, active C] give i = 2, offset = 1, selectedIndex =
                                // 1, which is C in [B, C]. With no match the first item stays
                                // selected.
                                selectedIndex = (index + i - offset);
                            }
                        }
                        else
                        {
                            offset++;
                        }
                    }
                    list.Update(tupleList);

                    // set the selected value
                    list.SelectItem(selectedIndex);
                    // Expiring the list inside the running solution is not allowed, so a new
                    // solution is scheduled 5 ms later and its callback expires the list first,
                    // feeding the selection into input 0.
                    OnPingDocument().ScheduleSolution(5, _callback => list.ExpireSolution(false));
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "User has no projects. Create a project to continue.");
            }
        }

        /// <summary>
        /// Sets the text shown under the component to the active project's name, or clears it when
        /// none is loaded.
        /// </summary>
        private void SetMessge()
        {
            Message = GrasshopperClient.Instance.ActiveProject == null ? string.Empty : GrasshopperClient.Instance.ActiveProject.Name;
        }

        // Generate output for analysis and export it.
        private void GenerateAnalysisOutput()
        {
            // Reached only with an active project: the menu items are enabled only then, and the
            // button path loads one first.
            if (GrasshopperClient.Instance.ActiveProject.AnalysisCount > 0)
            {
                var paramAnalysis = this.AddDataParameter(0, "Analysis", "Analysis", "Project analyses", 23);
                paramAnalysis.IconDisplayMode = GH_IconDisplayMode.name;
                paramAnalysis.MutableNickName = false;

                var analysisGoos = GrasshopperClient.Instance.ActiveProject.AnalysisCollection.Values.ToArray();
                // Persistent data replaces whatever the parameter held, and ExpireSolution(true)
                // pushes the analyses downstream at once.
                paramAnalysis.SetPersistentData(analysisGoos);
                paramAnalysis.ExpireSolution(true);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project contains no analyses.");
            }
        }

        // Generate output for building geometry and export it.
        private void GenerateBuildingOutput()
        {
            if (GrasshopperClient.Instance.ActiveProject.GeometryCount > 0)
            {
                var geometryColor = Color.WhiteSmoke;
                var meshList = new List<GH_Mesh>();
                foreach (var geometry in GrasshopperClient.Instance.ActiveProject.GeometryCollection.Values)
                {
                    // Coplanar faces are merged at the Rhino document's absolute tolerance. Every
                    // vertex is then painted WhiteSmoke so each building renders in a single flat
                    // colour.
                    var mesh = geometry.ToRhinoMesh();
                    mesh.MergeAllCoplanarFaces(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    mesh.VertexColors.SetColors(Enumerable.Repeat(geometryColor, mesh.Vertices.Count).ToArray());
                    meshList.Add(new GH_Mesh(mesh));
                }

                var paramMesh = this.AddParamMesh(0, "Buildings", "Buildings", "Project buildings", 22, 57);
                paramMesh.IconDisplayMode = GH_IconDisplayMode.name;
                paramMesh.MutableNickName = false;
                paramMesh.PersistentData.AppendRange(meshList);
                paramMesh.ExpireSolution(true);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project contains no buildings.");
            }
        }

        // Generate output for vegetation and export it.
        private void GenerateVegetationOutput()
        {
            var project = GrasshopperClient.Instance.ActiveProject;
            // Unlike ground materials, a missing vegetation id only warns; loading is still
            // attempted below.
            if (project.VegetationId == Guid.Empty) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project does not support vegetation.");
            // Vegetation is loaded lazily, and the second check catches a load that still yields
            // nothing.
            if (project.Vegetation.IsEmpty) project.LoadVegetation();
            if (project.Vegetation.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project contains no vegetation.");
                return;
            }

            var paramPlants = this.AddParamPlant("Vegetation", "Vegetation", "Project Vegetation", 18, 79);
            paramPlants.IconDisplayMode = GH_IconDisplayMode.name;
            paramPlants.MutableNickName = false;

            var registry = GrasshopperClient.Instance.VegetationRegistry;
            foreach (var plant in project.Vegetation.Elements.Values)
            {
                // Each plant instance reuses its model's template mesh from the registry, looked
                // up by ModelId.
                var model = registry.GetPlant(plant.ModelId);
                var geometry = registry.GetGeometry(plant.ModelId).ToRhinoMesh();

                // The template is scaled to the instance's size. Example: model crown 4 and height
                // 10, plant crown 6 and height 5, give scaleXY 1.5 and scaleZ 0.5.
                var scaleXY = plant.CrownDiameter / model.CrownDiameter;
                var scaleZ = plant.Height / model.Height;
                // Scaling about the WorldXY origin happens before the translation. In the reverse
                // order the position would be scaled too.
                var plant_goo = new Plant_Goo(plant, geometry)
                    .Transform(Rhino.Geometry.Transform.Scale(Plane.WorldXY, scaleXY, scaleXY, scaleZ))
                    .Transform(Rhino.Geometry.Transform.Translation(new Point3d(plant.Position.X, plant.Position.Y, plant.Position.Z) - Point3d.Origin)) as Plant_Goo;

                // Invalid plants are dropped from the output, and the reason is reported as a
                // warning.
                if (plant_goo.IsValid)
                    paramPlants.PersistentData.Append(plant_goo);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, plant_goo.IsValidWhyNot);
            }
            paramPlants.ExpireSolution(true);
        }

        // Generate output for ground materials and export it.
        private void GenerateGroundMaterialsOutput()
        {
            // Run only from OnPrimaryButtonPressed; there is no menu item for ground materials.
            var project = GrasshopperClient.Instance.ActiveProject;

            // Ensure that the project supports ground materials
            if (project.GroundMaterialsId == Guid.Empty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project does not support ground materials.");
                return;
            }

            // Attempt to load the other materials if we have not already.
            if (project.GroundMaterials.IsEmpty) project.LoadGroundMaterials();

            // Ensure that materials are available.
            if (project.GroundMaterials.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Project contains no ground materials.");
                return;
            }

            // Create a data structure to hold our meshes
            var meshGrid = new GH_Structure<GH_Mesh>();

            // Track ground materials
            var materialIndex = 0;

            // Precheck tolerance
            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Iterate over Ground Materials and create a mesh from the polygons in each.
            foreach (var kvp in project.GroundMaterials.Elements)
            {
                var materialMeshes = new List<GH_Mesh>();
                // Each material key gets its own branch in meshGrid, numbered 0, 1, 2 in the order
                // the Elements dictionary enumerates them. Polygons are measured from the project
                // box corner, as in DeconstructGroundMaterials, so they share the buildings' frame.
                var polygonGroups = project.GroundMaterials.GetPolygons(kvp.Key, new GeoJSON.Net.Geometry.Position(project.Box[0, 1], project.Box[0, 0]));
                // The registry colour is converted to RGBA and rebuilt with Color.FromArgb, whose
                // first argument is alpha.
                var materialColor = GrasshopperClient.Instance.GroundMaterialRegistry.Get(kvp.Key).DiffuseColor.ToRGBA();
                var systemColor = Color.FromArgb(materialColor.A, materialColor.R, materialColor.G, materialColor.B);

                foreach (var polygonGroup in polygonGroups)
                {
                    foreach (var polygon in polygonGroup)
                    {
                        // Each polygon becomes polyline curves and is then meshed at the tolerance
                        // read once above. Every resulting mesh gets the material's colour on all
                        // vertices.
                        var polyline = polygon.ToPolylineCurves();
                        var meshes = polyline.ToFastRenderMeshes(tolerance);

                        foreach (var mesh in meshes)
                        {
                            mesh.VertexColors.SetColors(Enumerable.Repeat(systemColor, mesh.Vertices.Count).ToArray());
                            materialMeshes.Add(new GH_Mesh(mesh));
                        }
                    }
                }
                // The post-increment gives the first material branch {0}, the next {1}, and so on.
                meshGrid.AppendRange(materialMeshes, new GH_Path(materialIndex++));
            }

            var paramMeshes = this.AddParamMesh(0, "GroundMaterials", "GroundMaterials", "Project GroundMaterials", 4, 101);
            paramMeshes.IconDisplayMode = GH_IconDisplayMode.name;
            paramMeshes.MutableNickName = false;
            // The whole tree is set at once, so downstream components see one branch per material.
            paramMeshes.SetPersistentData(meshGrid);
            paramMeshes.ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ProjectComponentAttributes(this);
        }

        // Make sure everything has the correct parameter types for inputs.
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input is optional so the component can solve before any project is chosen; the
            // value list from InitializeInputs feeds it.
            int index = pManager.AddTextParameter("ProjectId", "I", "Id of the project to load.", GH_ParamAccess.item);
            Params.Input[index].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ProjectId", "P", "Id of active project.", GH_ParamAccess.item);
        }

        /// <summary>
        /// The message is set first so it shows the active project even when the user is
        /// unauthenticated or no id arrives.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SetMessge();
            string pid = string.Empty;

            if (GrasshopperClient.Instance.IsAuthenticated())
            {
                InitializeInputs();
                if (DA.GetData(0, ref pid))
                {
                    // Guid.Parse throws FormatException on text that is not a GUID, so nothing is
                    // output then. The following SetMessge still reads ActiveProject, so the
                    // message changes only after a load.
                    this.projectId = Guid.Parse(pid);
                    SetMessge();
                    DA.SetData(0, projectId);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "User not authenticated");
            }
        }

        /// <summary>
        /// Item states are computed when the menu opens: Load needs authentication, while the rest
        /// need a loaded project.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Any exception while adding items is swallowed, and the finally block always appends
            // the standard menu items.
            try
            {
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add("Load Project", null, OnPrimaryButtonPressed).Enabled = GrasshopperClient.Instance.IsAuthenticated();
                // Unloading refreshes the message so it no longer shows the old project name.
                menu.Items.Add("Unload Project", null, (s, e) => { GrasshopperClient.Instance.UnloadActiveProject(); SetMessge(); }).Enabled = GrasshopperClient.Instance.ActiveProject != null;
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add("Get Analysis", null, (s, e) => { GenerateAnalysisOutput(); }).Enabled = GrasshopperClient.Instance.ActiveProject != null;
                menu.Items.Add("Get Buildings", null, (s, e) => { GenerateBuildingOutput(); }).Enabled = GrasshopperClient.Instance.ActiveProject != null;
                menu.Items.Add("Get Vegetation", null, (s, e) => { GenerateVegetationOutput(); }).Enabled = GrasshopperClient.Instance.ActiveProject != null;
            }
            catch (Exception)
            { }
            finally
            {
                base.AppendAdditionalMenuItems(menu);
            }
        }

        /// <summary>
        /// Shared by the canvas button and the Load Project menu item.
        /// </summary>
        internal void OnPrimaryButtonPressed(object sender, EventArgs args)
        {
            if (!GrasshopperClient.Instance.IsAuthenticated()) return;

            // With no id stored yet, a solution is requested first so SolveInstance can copy the
            // selected id into projectId.
            if (projectId == Guid.Empty) ExpireSolution(true);

            // The async load runs on a thread-pool thread and is waited on here. This blocks the
            // caller until the project is active, and the load's continuations never need the
            // blocked thread.
            Task.Run(async () =>
            {
                await GrasshopperClient.Instance.LoadProjectAsync(projectId, true);
            }).GetAwaiter().GetResult();

            // These run after the load because each one reads the newly active project. The final
            // ExpireSolution recomputes the component with the new outputs.
            GenerateAnalysisOutput();
            GenerateBuildingOutput();
            GenerateVegetationOutput();
            GenerateGroundMaterialsOutput();

            ExpireSolution(true);
        }

        internal void OnSecondaryButtonPressed(object sender, EventArgs args)
        {
            GrasshopperClient.Instance.LaunchWebApplication();
        }
    }

    /// <summary>
    /// Adds a 30-pixel strip under the standard component body that holds a Load Project button.
    /// Mouse-down and mouse-up inside it trigger ProjectComponent.OnPrimaryButtonPressed.
    /// </summary>
    public class ProjectComponentAttributes : GH_ComponentAttributes
    {
        private RectangleF primaryButtonBounds;
        private RectangleF secondaryButtonBounds;
        /// <summary>
        /// Set on mouse-down inside the button, cleared on mouse-up inside it, and used by Render
        /// to draw the pressed colour.
        /// </summary>
        private bool primaryButtonPressed;
        private bool secondaryButtonPressed;

        public ProjectComponentAttributes(GH_Component owner) : base(owner) { }

        /// <summary>
        /// Example: base bounds at Y 100 with height 60 grow to height 90, ending at 190. The
        /// button strip becomes Y 160 with height 30, then Inflate(-5, -5) leaves Y 165 with height
        /// 20, inset 5 pixels on each side.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            Rectangle rec0 = GH_Convert.ToRectangle(Bounds);
            rec0.Height += 30;

            Rectangle rec1 = rec0;
            rec1.Y = rec1.Bottom - 30;
            rec1.Height = 30;
            rec1.Inflate(-5, -5);

            Bounds = rec0;
            this.primaryButtonBounds = rec1;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // This is where we draw our buttons.
            if (channel == GH_CanvasChannel.Objects)
            {
                // The button is drawn only on the Objects channel, after the base body. It is
                // White while pressed and Grey otherwise, and the capsule is disposed after each
                // draw.
                GH_Capsule button = GH_Capsule.CreateTextCapsule(primaryButtonBounds, primaryButtonBounds, primaryButtonPressed ? GH_Palette.White : GH_Palette.Grey, "Load Project", 5, 0);
                button.Render(graphics, Selected, Owner.Locked, false);
                button.Dispose();
            }
        }

        /// <summary>
        /// Handled stops the canvas from treating a click on the button as the start of a drag or
        /// selection. Clicks elsewhere fall through to the base behaviour.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent args)
        {
            if (args.Button == MouseButtons.Left)
            {
                // Is this button 1?
                if (primaryButtonBounds.Contains(args.CanvasLocation))
                {
                    primaryButtonPressed = true;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
            }

            return base.RespondToMouseDown(sender, args);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent args)
        {
            if (args.Button == MouseButtons.Left)
            {
                ProjectComponent component = Owner as ProjectComponent;
                if (component != null)
                {
                    // Is this button 1?
                    if (primaryButtonBounds.Contains(args.CanvasLocation) && primaryButtonPressed)
                    {
                        primaryButtonPressed = false;
                        sender.Refresh();

                        if (GrasshopperClient.Instance.IsAuthenticated())
                        {
                            component.OnPrimaryButtonPressed(sender, args);
                        }
                        // Release ends this object's mouse handling for the gesture once the
                        // button action has run.
                        return GH_ObjectResponse.Release;
                    }

                    else if (secondaryButtonBounds.Contains(args.CanvasLocation) && secondaryButtonPressed)
                    {
                        secondaryButtonPressed = false;
                        sender.Refresh();

                        if (GrasshopperClient.Instance.IsAuthenticated())
                        {
                            component.OnSecondaryButtonPressed(sender, args);
                        }
                        return GH_ObjectResponse.Release;
                    }
                }
            }
            return base.RespondToMouseUp(sender, args);
        }
    }
}
