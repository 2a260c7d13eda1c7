/*
 * Builds flat colored pixel-grid meshes in the world XY plane, square analysis frames on the
 * active view's construction plane, and a filter that keeps meshes whose bounding box reaches into
 * a box raised above a frame. The two grid builders share the same sizing and color rules: one
 * color per cell, generated at random when none are given.
 */
using AlnoVel.Core.Utility;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.RhinoShared
{
    public static class Geometry 
    {
        /// <summary>
        /// Column and row counts are truncated, e.g. width 10 with cellWidth 3 gives 3 columns,
        /// leaving a remainder strip uncovered. Each cell gets two triangles over six unshared
        /// vertices, all given the same color, so colors do not blend across cells.
        /// </summary>
        public static Mesh GetTriangulatedPixelMesh(double cellWidth, double cellHeight, double width, double height, System.Drawing.Color[] colors = null)
        {
            Mesh mesh = new Mesh();
            int colorIndex = 0;

            int cols = (int)(width / cellWidth);
            int rows = (int)(height / cellHeight);

            // If no colors provided generate random colors for each rectangle
            if (colors == null)
            {
                colors = Color.GetRandomColors(cols * rows);
            }
            // Else check if required number of colors are provided
            else
            {
                // Exactly cols * rows colors are required, consumed row by row starting at the
                // origin.
                if (colors.Length != cols * rows)
                {
                    throw new ArgumentException("Insufficient colors provided.");
                }
            }

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int v1, v2, v3;

                    double x = j * cellWidth;
                    double y = i * cellHeight;

                    // Add and save vertices of the triangle
                    v1 = mesh.Vertices.Add(x, y, 0);
                    v2 = mesh.Vertices.Add(x + cellWidth, y, 0);
                    v3 = mesh.Vertices.Add(x + cellWidth, y + cellHeight, 0);

                    // Add the face
                    mesh.Faces.AddFace(v1, v2, v3);

                    v1 = mesh.Vertices.Add(x, y, 0);
                    v2 = mesh.Vertices.Add(x + cellWidth, y + cellHeight, 0);
                    v3 = mesh.Vertices.Add(x, y + cellHeight, 0);
                    mesh.Faces.AddFace(v1, v2, v3);

                    // Set vertex colors for color map
                    for (int k = 0; k < 6; k++)
                    {
                        // Six colors per cell, one per vertex added above, keep VertexColors
                        // aligned with Vertices.
                        mesh.VertexColors.Add(colors[colorIndex]);
                    }
                    colorIndex++;
                }
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }
        /// <summary>
        /// Same grid and color rules as GetTriangulatedPixelMesh, but each cell is one quad over
        /// four unshared vertices with four matching vertex colors.
        /// </summary>
        public static Mesh GetQuadPixelMesh(double cellWidth, double cellHeight, double width, double height, System.Drawing.Color[] colors = null)
        {
            Mesh mesh = new Mesh();
            int colorIndex = 0;

            int cols = (int)(width / cellWidth);
            int rows = (int)(height / cellHeight);

            // If no colors provided generate random colors for each quad
            if (colors == null)
            {
                colors = Color.GetRandomColors(cols * rows);
            }
            // Else check if required number of colors are provided
            else
            {
                if (colors.Length != cols * rows)
                {
                    throw new ArgumentException("Insufficient colors provided.");
                }
            }

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int v1, v2, v3, v4;

                    double x = j * cellWidth;
                    double y = i * cellHeight;

                    // Add and save vertices of the quad
                    v1 = mesh.Vertices.Add(x, y, 0);
                    v2 = mesh.Vertices.Add(x + cellWidth, y, 0);
                    v3 = mesh.Vertices.Add(x + cellWidth, y + cellHeight, 0);
                    v4 = mesh.Vertices.Add(x, y + cellHeight, 0);

                    // Add the face
                    mesh.Faces.AddFace(v1, v2, v3, v4);

                    // Set vertex colors for color map
                    for (int k = 0; k < 4; k++)
                    {
                        mesh.VertexColors.Add(colors[colorIndex]);
                    }
                    colorIndex++;
                }
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// Builds a size by size rectangle on the active viewport's construction plane moved to
        /// origin; a size rejected by Helpers.IsAnalysisSizeValid throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Rectangle3d GetAnalysisFrame(RhinoDoc doc, Point3d origin, bool centered = true, double size = 512)
        {
            if (Helpers.IsAnalysisSizeValid(size))
            {
                var frameSize = size;
                var plane = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
                
                Plane planeAtOrigin = new Plane(plane) { Origin = origin };
                Rectangle3d rectangle3D = new Rectangle3d(planeAtOrigin, frameSize, frameSize);

                // Shifting by half the size along both plane axes puts origin at the center, e.g.
                // size 512 moves the corner 256 units back along X and along Y.
                if (centered)
                {
                    var translationVector = new Vector3d(-0.5 * frameSize * (plane.XAxis + plane.YAxis));
                    rectangle3D.Transform(Transform.Translation(translationVector));
                }

                return rectangle3D;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Makes a square frame whose side is the larger rectangle dimension, anchored at corner 0;
        /// with centered true, that corner becomes the frame's center.
        /// </summary>
        public static Rectangle3d GetAnalysisFrame(RhinoDoc doc, Rectangle3d rectangle, bool centered = true)
        {
            var origin = rectangle.Corner(0);
            var size = Math.Max(rectangle.Width, rectangle.Height);

            return GetAnalysisFrame(doc, origin, centered, size);
        }

        /// <summary>
        /// Lazily yields each mesh whose bounding box has at least one of its first four corners
        /// inside the raised box, e.g. a frame from (0,0,0) to (512,512,0) with height 200 tests
        /// against a box reaching z 200. The break yields each mesh at most once.
        /// </summary>
        public static IEnumerable<Mesh> GetFilteredGeometry(IEnumerable<Mesh> meshes, Rectangle3d analysisFrame, double height = 200)
        {
            // Built from the frame's bounding box plus a world Z offset, so the box is axis-aligned
            // and covers the frame even when the frame plane is rotated.
            var analysisBox = BoundingBox.Union(analysisFrame.BoundingBox, analysisFrame.BoundingBox.Max + new Vector3d(0, 0, height));

            foreach (var mesh in meshes)
            {
                var box = mesh.GetBoundingBox(false);
                var corners = box.GetCorners();

                for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
                {
                    if (analysisBox.Contains(corners[cornerIndex]))
                    {
                        yield return mesh;
                        break;
                    }
                }
            }
        }
    }
}
