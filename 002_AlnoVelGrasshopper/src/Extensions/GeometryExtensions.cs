using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Grasshopper.Extensions
{
    public static class GeometryExtensions
    {
        ///<summary>Returns a list of all of the edge curves of a planar face
        ///with the first curve being the outerloop of the face and the rest of
        ///the curves all being holes. This makes sure that none of the curves
        ///are in a nested list, like how `brep.DuplicateEdgeCurves()` returns.
        ///</summary>
        public static List<Curve> BrepFaceToCurves(this BrepFace face, bool projectToXY = true)
        {
            // Non-planar faces are rejected with an ArgumentException.
            if (!face.IsPlanar())
                throw new ArgumentException("Face is not planar.");
            var curves = new List<Curve>();
            // Takes the first joined curve, so the outer loop is expected to join into a single
            // curve.
            var outerCrv = Curve.JoinCurves(face.OuterLoop.Trims.Select(t => t.Edge.DuplicateCurve()))[0];
            curves.Add(outerCrv);
            foreach (BrepLoop loop in face.Loops)
            {
                if (loop.LoopType == BrepLoopType.Inner)
                {
                    // Hole edges are added unjoined here and joined by the final JoinCurves.
                    curves.AddRange(loop.Trims.Select(t => t.Edge.DuplicateCurve()));
                }
            }
            if (projectToXY)
            {
                // Flattens every curve onto the world XY plane, setting z to 0.
                var xform = Transform.PlanarProjection(Plane.WorldXY);
                curves.ForEach(c => c.Transform(xform));
            }
            return Curve.JoinCurves(curves).ToList();
        }


        /// <summary>
        /// Puts one branch per face, numbered across all breps in order. For example, two breps
        /// with 6 faces each give paths {0} to {11}.
        /// </summary>
        public static GH_Structure<GH_Curve> BrepsToOrderedCurves(this IEnumerable<Brep> breps, bool projectToXY = true)
        {
            var curveTree = new GH_Structure<GH_Curve>();
            int i = 0;

            foreach (var solid in breps)
            {
                foreach (var face in solid.Faces)
                {
                    var list = BrepFaceToCurves(face, projectToXY)
                    .Select(curve => new GH_Curve(curve));
                    curveTree.AppendRange(list, new GH_Path(i++));
                }
            }
            return curveTree;
        }
    }

}
