/*
 * Turns an analysis result on the single input into a pixel mesh, the result's data tree and its
 * legend colours, then repaints the active Rhino document. A context-menu toggle switches between
 * a quad mesh and a triangulated mesh. The choice lives in one field that both the solve and the
 * menu read. Toggling it forces a fresh solve, so the output mesh changes at once.
 */
using System;
using System.Windows.Forms;

using Grasshopper.Kernel;

using Rhino;

using CoreHelpers = AlnoVel.Core.Utility.Helpers;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_DisplayResults_Component : GH_Component
    {
        /// <summary>
        /// Chosen mesh style. It starts as quads and only the menu handler changes it.
        /// </summary>
        private bool _isQuadMesh = true;
        public MELREZA_DisplayResults_Component()
          : base("MELREZA_DisplayResults", "DisplayResults",
              "Gets analysis results",
              "AlnoVel", "03 Simulation")
        {
        }

        protected override System.Drawing.Bitmap Icon => CoreHelpers.GetBitmap(Core.Properties.Resources.Icon_DisplayResults_24x24);
        public override Guid ComponentGuid => new Guid("AB0CB88E-7F49-44FA-B1E3-A8DEB090534D");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Results", "R", "Result Data", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Result Mesh", GH_ParamAccess.item);
            pManager.AddGenericParameter("Data", "D", "Generic Data of the 512x512 space as a DataTree", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Colors", "C", "", GH_ParamAccess.list); 
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = string.Empty;
            Utility.AnalysisResult? result = null;
            // When the input holds no value, nothing is set, so the outputs stay empty rather than
            // showing a previous mesh.
            if (DA.GetData(0, ref result)) {
                var mesh = (_isQuadMesh) ?
                    Utility.Geometry.GetQuadPixelMesh(result.Analysis) :
                    Utility.Geometry.GetTriangulatedPixelMesh(result.Analysis);
                Message = (_isQuadMesh) ? "Quad-Mesh" : "Tri-Mesh";

                DA.SetData(0, mesh);
                DA.SetDataTree(1, result.Data);
                DA.SetDataList(2, result.Analysis.LegendVisualizationColors);
                // Repaints the viewports so the new preview mesh shows immediately.
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Add returns the new item's index, which is used to tick the entry while quad mode is
            // on.
            var meshtype = menu.Items.Add(new ToolStripMenuItem("Quad Mesh", null, OnMeshTypeClicked));
            (menu.Items[meshtype] as ToolStripMenuItem).Checked = _isQuadMesh;
        }

        private void OnMeshTypeClicked(object sender, EventArgs e)
        {
            _isQuadMesh = !_isQuadMesh;
            // Passing true recomputes straight away with the flipped mesh style.
            ExpireSolution(true);
        }
    }
}
