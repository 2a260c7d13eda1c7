/*
 * A display conduit that draws a rectangle as a half-transparent red filled surface with a red
 * outline of width 2. Callers enable it to show it; Dispose only disables it.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using System;
using System.Drawing;

namespace AlnoVel.Rhinoceros
{
    public class CustomConduit : DisplayConduit, IDisposable
    {
        public DisplayMaterial Material { get; private set; }       
        public Rhino.Geometry.Rectangle3d Rectangle { get; set; } = Rectangle3d.Unset;
     
        public CustomConduit(Rhino.Geometry.Rectangle3d rectangle) : base()
        {
            this.Rectangle = rectangle;

            this.Material = new DisplayMaterial()
            {
                Diffuse = Color.Red,
                Transparency = 0.5
            };
        }

        /// <summary>
        /// Adds the rectangle to the scene bounds so views do not clip it.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);

            e.IncludeBoundingBox(Rectangle.BoundingBox);
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);

            // Depth writing and testing let other geometry hide the fill and be hidden by it, even
            // in the foreground pass.
            e.Display.EnableDepthWriting(true);
            e.Display.EnableDepthTesting(true);

            // Takes the first planar brep built from the rectangle outline at the active
            // document's tolerance. A degenerate or unset rectangle gives none and draws nothing.
            var surface = Brep.CreatePlanarBreps(Rectangle.ToNurbsCurve(),RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)?[0];
            if (surface == null)
            {
                return;
            }

            e.Display.DrawBrepShaded(surface, this.Material);
            e.Display.DrawCurve(Rectangle.ToNurbsCurve(), this.Material.Diffuse, 2);
        }


        public void Dispose()
        {
            this.Enabled = false;
        }
    }
}
