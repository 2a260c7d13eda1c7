/*
 * Converts meshes between Rhino and two flat formats, GeometryContainer and dotbim.Mesh, where
 * coordinates are stored as consecutive x, y, z triples and faces as consecutive triples of vertex
 * indices.
 */
using System.Collections.Generic;

using Rhino.Geometry;
using System.Linq;
using AlnoVel.Core;


namespace AlnoVel.RhinoShared
{
    public static class Converters
    {
        /// <summary>
        /// Reads Coordinates three at a time into vertices, e.g. nine numbers give three vertices.
        /// </summary>
        public static Mesh GeometryContainerToRhinoMesh(GeometryContainer dotBimMesh)
        {
            Mesh rhinoMesh = new Mesh();

            #region populate vertices
            for (int i = 0; i < dotBimMesh.Coordinates.Length; i += 3)
            {
                rhinoMesh.Vertices.Add(dotBimMesh.Coordinates[i], dotBimMesh.Coordinates[i + 1], dotBimMesh.Coordinates[i + 2]);
            }
            #endregion
            #region populate indices, if not found, assume count / 3
            // When no indices are given, sequential indices 0 to n-1 are generated and written
            // back into the input, so every three consecutive vertices form one triangle; three
            // vertices yield the single face 0, 1, 2.
            if (dotBimMesh.Indices.Length == 0)
            {
                dotBimMesh.Indices = Enumerable.Range(0, dotBimMesh.Coordinates.Length / 3).ToArray();
            }

            for (int i = 0; i < dotBimMesh.Indices.Length; i += 3)
            {
                rhinoMesh.Faces.AddFace(dotBimMesh.Indices[i], dotBimMesh.Indices[i + 1], dotBimMesh.Indices[i + 2]);
            }
            #endregion
            return rhinoMesh;
        }

        /// <summary>
        /// Same conversion as GeometryContainerToRhinoMesh for list-based dotbim.Mesh input; an
        /// empty Indices list is likewise replaced on the input.
        /// </summary>
        public static Mesh DotBimMeshToRhinoMesh(dotbim.Mesh dotBimMesh)
        {
            Mesh rhinoMesh = new Mesh();

            #region populate vertices
            for (int i = 0; i < dotBimMesh.Coordinates.Count; i += 3)
            {
                rhinoMesh.Vertices.Add(dotBimMesh.Coordinates[i], dotBimMesh.Coordinates[i + 1], dotBimMesh.Coordinates[i + 2]);
            }
            #endregion
            #region populate indices, if not found, assume count / 3
            if (dotBimMesh.Indices.Count == 0)
            {
                dotBimMesh.Indices = Enumerable.Range(0, dotBimMesh.Coordinates.Count / 3).ToList();
            }

            for (int i = 0; i < dotBimMesh.Indices.Count; i += 3)
            {
                rhinoMesh.Faces.AddFace(dotBimMesh.Indices[i], dotBimMesh.Indices[i + 1], dotBimMesh.Indices[i + 2]);
            }
            #endregion
            return rhinoMesh;
        }

        /// <summary>
        /// Rounds each coordinate to precision decimals, e.g. 1.23456 becomes 1.235 with the
        /// default 3, and writes three indices per face, taken from corners A, B and C.
        /// </summary>
        public static dotbim.Mesh RhinoMeshToDotBimMesh(Rhino.Geometry.Mesh mesh, int precision = 3)
        {
            dotbim.Mesh dotBimMesh = new dotbim.Mesh();

            #region populate vertices
            dotBimMesh.Coordinates = new List<double>();

            foreach (Point3f vertice in mesh.Vertices)
            {
                dotBimMesh.Coordinates.AddRange(new List<double>{ System.Math.Round(vertice.X, precision), System.Math.Round(vertice.Y, precision), System.Math.Round(vertice.Z, precision) });
            }
            #endregion
            #region populate indices
            dotBimMesh.Indices = new List<int>();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace face = mesh.Faces[i];
                dotBimMesh.Indices.AddRange(new List<int>{face.A, face.B, face.C});
            }
            #endregion
            return dotBimMesh;
        }
    }
}
