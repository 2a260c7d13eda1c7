/*
 * Wraps a Project as Grasshopper geometry so it can be previewed and moved in the canvas. The
 * constructor turns the project's geometries into a cache of meshes and builds a planar surface
 * from its boundary rectangle. The preview methods draw those cached meshes and the rectangle,
 * placed on the analysis plane. Transform and DuplicateGeometry copy the meshes and plane into a
 * new goo that references the same Project, so the Project itself is never moved.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using AlnoVel.Core;
using AlnoVel.Grasshopper.Utility;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace AlnoVel.Grasshopper
{
    public class MELREZA_Project_Goo : GH_GeometricGoo<Project>, IGH_PreviewData
    {
        #region Properties

        /// <summary>
        /// Filled once by InitializeGeometry; holds only valid meshes. A transformed copy gets its
        /// own moved duplicates.
        /// </summary>
        List<Mesh> _geometryCache = new List<Mesh>();
        public Brep AnalysisSurface { get; internal set; }
        /// <summary>
        /// Starts at WorldXY; DrawViewportWires maps the rectangle from WorldXY onto this plane, so
        /// transforms accumulate here.
        /// </summary>
        Plane _analysisPlane = Plane.WorldXY;
        /// <summary>
        /// Comes from the project's rectangle, so it ignores transforms applied to the cached
        /// meshes and plane.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                if (Value != null)
                {
                    return Value.GetBoundaryRectangle().BoundingBox;
                }
                else
                {
                    return BoundingBox.Unset;
                }
            }
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                if (Value != null)
                {
                    return Value.GetBoundaryRectangle().BoundingBox;
                }
                else
                {
                    return BoundingBox.Unset;
                }
            }
        }
        public override string TypeName
        {
            get { return "Project"; }
        }

        public override string TypeDescription
        {
            get { return "Project geometry"; }
        }

        #endregion

        #region Constructors
        public MELREZA_Project_Goo(Project project)
        {
            Value = project;
            InitializeGeometry();
        }

        #endregion

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // Placeholder or empty projects draw nothing.
            if (Value != null && !Value.IsPlaceholder)
            {
                var client = Client.Instance as Client;

                foreach (var mesh in _geometryCache)
                {
                    args.Pipeline.DrawMeshShaded(mesh, new DisplayMaterial(System.Drawing.Color.White));
                }
            }
        }
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value != null && !Value.IsPlaceholder)
            {
                var client = Client.Instance as Client;
                // Rebuilt on each redraw from the untransformed rectangle, then moved onto the
                // current plane.
                var curve = Value.GetBoundaryRectangle().ToNurbsCurve();
                curve.Transform(Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, _analysisPlane));
                args.Pipeline.DrawCurve(curve, client.PrimaryColor, 3);

                foreach (var mesh in _geometryCache)
                {
                    args.Pipeline.DrawMeshWires(mesh, client.SecondaryColor, 1);
                }

            }
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // The copy takes this goo's meshes and plane, so earlier transforms are kept.
            var result = new MELREZA_Project_Goo(Value);
            // The constructor has already rebuilt the cache from Value; it is replaced here so
            // that moved meshes carry over.
            result._geometryCache = _geometryCache.Select(m => m.DuplicateMesh()).ToList();
            result._analysisPlane = _analysisPlane;
            return result;
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox boundingBox = new BoundingBox();
            foreach(var m in _geometryCache)
            {
                boundingBox.Union(m.GetBoundingBox(false));
            }

            return boundingBox;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            return DuplicateGeometry() as MELREZA_Project_Goo;

        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Transform copies this goo's meshes and plane, so only the new copy's meshes and
            // plane move; this instance and the project are left unchanged.
            var result = DuplicateGeometry() as MELREZA_Project_Goo;
            foreach (var m in result._geometryCache)
            {
                m.Transform(xform);
            }
            // Plane is a struct, and this is a field, so Transform updates the stored plane of the
            // copy in place.
            result._analysisPlane.Transform(xform);
            return result;
        }

        private void InitializeGeometry()
        {
            try
            {
                if (Value != null)
                {
                    // Only the first planar Brep from the rectangle's outline is kept.
                    AnalysisSurface = Brep.CreatePlanarBreps(Value.GetBoundaryRectangle().ToNurbsCurve(), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];
                    // Falls back to 0.001 when no document is open.
                    double tol = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                    foreach (var container in Value.Geometries)
                    {
                        // Conversion may give null, and invalid meshes are skipped rather than
                        // cached.
                        var mesh = container.Value.GeometryContainerToRhinoMesh();
                        if (mesh != null && mesh.IsValid)
                        {
                            // Merging coplanar faces within the tolerance reduces the faces drawn.
                            mesh.MergeAllCoplanarFaces(tol);
                            _geometryCache.Add(mesh);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception ends setup; meshes cached before the failure stay, and
                // AnalysisSurface may remain unset.
                Dialogs.ShowMessage("<ProjectGoo> Initialization Failed!", "AlnoVel");
            }
        }


    }
}
