/*
 * Converts meshes between Rhino and two flat triangle formats, GeometryContainer and dotbim.Mesh.
 * Both formats store coordinates as consecutive x,y,z triples and faces as consecutive index
 * triples. When a flat mesh has no indices, its vertices are read as sequential triangles, and the
 * generated indices are written back into the input. Going from Rhino to dotbim triangulates the
 * Rhino mesh in place and rounds each coordinate.
 */
#region Using clauses

using System;
using System.Linq;
using System.Collections.Generic;
using AlnoVel.Core;
using Rhino.Geometry;
using Rhino.Collections;
#endregion
namespace AlnoVel.Grasshopper.Utility
{
  public static class Converters
  {
    #region General

    public static Mesh GeometryContainerToRhinoMesh(GeometryContainer dotBimMesh)
    {
      Mesh mesh = new Mesh();

      for (int i = 0; i < dotBimMesh.Coordinates.Length; i += 3)
      {
        mesh.Vertices.Add(
          dotBimMesh.Coordinates[i],
          dotBimMesh.Coordinates[i + 1],
          dotBimMesh.Coordinates[i + 2]
          );
      }

      if(dotBimMesh.Indices.Length == 0)
      {
        // The input object is changed here. For example, 9 coordinates give 3 vertices and Indices
        // [0,1,2], which makes one face.
        dotBimMesh.Indices = Enumerable.Range(0, dotBimMesh.Coordinates.Length / 3).ToArray();
      }

      // The index count must be a multiple of 3, or reading i + 1 or i + 2 runs past the end.
      for (int i = 0; i < dotBimMesh.Indices.Length; i += 3)
      {
        mesh.Faces.AddFace(
          dotBimMesh.Indices[i],
          dotBimMesh.Indices[i + 1],
          dotBimMesh.Indices[i + 2]
          );
      }

      return mesh;
    }

    public static Mesh DotBimMeshToRhinoMesh(dotbim.Mesh dotBimMesh)
    {
      Mesh mesh = new Mesh();

      for (int i = 0; i < dotBimMesh.Coordinates.Count; i += 3)
      {
        mesh.Vertices.Add(
          dotBimMesh.Coordinates[i],
          dotBimMesh.Coordinates[i + 1],
          dotBimMesh.Coordinates[i + 2]
          );
      }

      if (dotBimMesh.Indices.Count == 0)
      {
        dotBimMesh.Indices = Enumerable.Range(0, dotBimMesh.Coordinates.Count / 3).ToList();
      }

      for (int i = 0; i < dotBimMesh.Indices.Count; i += 3)
      {
        mesh.Faces.AddFace(
          dotBimMesh.Indices[i],
          dotBimMesh.Indices[i + 1],
          dotBimMesh.Indices[i + 2]
          );
      }

      return mesh;
    }

    public static dotbim.Mesh RhinoMeshToDotBimMesh(Mesh mesh, int precision = 3)
    {
      // This changes the caller's mesh. Afterwards every face is a triangle, so reading A, B and C
      // below covers every face.
      mesh.Faces.ConvertQuadsToTriangles();

      dotbim.Mesh dotBimMesh = new dotbim.Mesh
      {
        Coordinates = new List<double>(),
      };

      foreach (var vertex in mesh.Vertices)
      {
        // With the default precision of 3, 1.23456 is stored as 1.235.
        dotBimMesh.Coordinates.AddRange(new List<double>()
        {
          Math.Round(vertex.X, precision),
          Math.Round(vertex.Y, precision),
          Math.Round(vertex.Z, precision)
        });
      }

      dotBimMesh.Indices = new List<int>();
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        var face = mesh.Faces[i];
        dotBimMesh.Indices.AddRange(new List<int>() { face.A, face.B, face.C });
      }

      return dotBimMesh;
    }
    #endregion
  }
}
