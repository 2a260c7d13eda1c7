using System.Linq;
using Rhino.Geometry;

namespace AlnoVel.Grasshopper.Extensions
{
    static class DotbimExtensions
    {
        /// <summary>
        /// Converts a Dotbim Mesh to a Rhino mesh.
        /// </summary>
        /// <param name="dotBimMesh">The Dotbim Mesh to convert.</param>
        /// <returns>A Rhino Mesh object.</returns>
        public static Mesh ToRhinoMesh(this dotbim.Mesh dotBimMesh)
        {
            Mesh rhinoMesh = new Mesh();

            // Convert vertices
            for (int i = 0; i < dotBimMesh.Coordinates.Count; i += 3)
            {
                rhinoMesh.Vertices.Add(
                    dotBimMesh.Coordinates[i],
                    dotBimMesh.Coordinates[i + 1],
                    dotBimMesh.Coordinates[i + 2]
                );
            }
            // With no indices, consecutive vertices form triangles: (0,1,2), (3,4,5), and so on.
            // The generated list is written back into the input mesh.
            if (dotBimMesh.Indices.Count == 0)
            {
                dotBimMesh.Indices = Enumerable.Range(0, dotBimMesh.Coordinates.Count / 3).ToList();
            }
            // Convert faces (assuming triangles)
            for (int i = 0; i < dotBimMesh.Indices.Count; i += 3)
            {
                rhinoMesh.Faces.AddFace(
                    dotBimMesh.Indices[i],
                    dotBimMesh.Indices[i + 1],
                    dotBimMesh.Indices[i + 2]
                );
            }

            return rhinoMesh;
        }
    }
}
