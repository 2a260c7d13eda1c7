using AlnoVel.Core.Analysis;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Collections.Generic;

namespace AlnoVel.Grasshopper.Utility
{
  public static class Geometry
  {
    /// <summary>
    /// Builds a flat 512×512 grid of one-unit cells at z = 0, coloured from the analysis. The
    /// colours are flattened row by row, and the grid loop fills x fastest, so ResultColors[i,j]
    /// colours the cell at x = j, y = i. For example, ResultColors[2,5] becomes index 1029 and
    /// colours the cell at (5,2).
    /// </summary>
    public static Mesh GetTriangulatedPixelMesh(BaseAnalysis analysis)
    {
      if (analysis.HasResults)
      {
        var colors = new List<System.Drawing.Color>();

        for (int i = 0; i < 512; i++)
        {
          for (int j = 0; j < 512; j++)
          {
            colors.Add(analysis.ResultColors[i, j]);
          }
        }

        return GetTriangulatedPixelMesh(
          1,
          1,
          512,
          512,
          colors.ToArray()
          );
      }
      else
      {
        // An analysis without results throws NullReferenceException, not ArgumentException.
        throw new NullReferenceException("Analysis has no result data.");
      }
    }

    public static Mesh GetTriangulatedPixelMesh(double cellWidth, double cellHeight, double width, double height, System.Drawing.Color[] colors = null)
    {
      var mesh = new Mesh();

      int gridColorIndex = 0;
      // The counts are truncated. A width of 10 with cellWidth 3 gives 3 columns, and the last
      // unit of width is left uncovered.
      int Xcount = (int)(width / cellWidth);
      int Ycount = (int)(height / cellHeight);

      // A null colour array means one random colour per cell. Any other array must match the cell
      // count exactly.
      if (colors == null)
      {
        colors = Color.GetRandomColors(Xcount * Ycount);
      }
      else if (colors.Length != Xcount * Ycount)
      {
        throw new ArgumentException("Insufficient colors provided.");
      }

      for (int j = 0; j < Ycount; j++)
      {
        for (int i = 0; i < Xcount; i++)
        {
          int vertexIndexA, vertexIndexB, vertexIndexC;

          var point0X = i * cellWidth;
          var point0Y = j * cellHeight;

          // Vertices are not shared between cells, so each cell keeps a solid colour instead of
          // blending with its neighbours. Both triangles wind counter-clockwise when seen from +Z,
          // so the computed normals face up.
          vertexIndexA = mesh.Vertices.Add(point0X, point0Y, 0);
          vertexIndexB = mesh.Vertices.Add(point0X + cellWidth, point0Y, 0);
          vertexIndexC = mesh.Vertices.Add(point0X + cellWidth, point0Y + cellHeight, 0);
          mesh.Faces.AddFace(vertexIndexA, vertexIndexB, vertexIndexC);

          vertexIndexA = mesh.Vertices.Add(point0X, point0Y, 0);
          vertexIndexB = mesh.Vertices.Add(point0X + cellWidth, point0Y + cellHeight, 0);
          vertexIndexC = mesh.Vertices.Add(point0X, point0Y + cellHeight, 0);
          mesh.Faces.AddFace(vertexIndexA, vertexIndexB, vertexIndexC);

          // Adding six colours for the six vertices just added keeps VertexColors aligned
          // one-to-one with Vertices. A 512×512 grid ends up with 1,572,864 vertices.
          for (int k = 0; k < 6; k++)
          {
            mesh.VertexColors.Add(colors[gridColorIndex]);
          }

          gridColorIndex++;

        }
      }

      mesh.Normals.ComputeNormals();
      mesh.Compact();

      return mesh;
    }

    public static Mesh GetQuadPixelMesh(BaseAnalysis analysis)
    {
      if (analysis.HasResults)
      {
        var colors = new List<System.Drawing.Color>();

        for (int i = 0; i < 512; i++)
        {
          for (int j = 0; j < 512; j++)
          {
            colors.Add(analysis.ResultColors[i, j]);
          }
        }

        return GetQuadPixelMesh(
          1,
          1,
          512,
          512,
          colors.ToArray()
          );
      }
      else
      {
        throw new NullReferenceException("Analysis has no result data.");
      }
    }

    /// <summary>
    /// Works like the triangulated version, except that each cell becomes one quad with four
    /// unshared vertices. A 512×512 grid therefore ends up with 1,048,576 vertices.
    /// </summary>
    public static Mesh GetQuadPixelMesh(double cellWidth, double cellHeight, double width, double height, System.Drawing.Color[] colors = null)
    {
      var mesh = new Mesh();

      int gridColorIndex = 0;
      int Xcount = (int)(width / cellWidth);
      int Ycount = (int)(height / cellHeight);

      if (colors == null)
      {
        colors = Color.GetRandomColors(Xcount * Ycount);
      }
      else if (colors.Length != Xcount * Ycount)
      {
        throw new ArgumentException("Insufficient colors provided.");
      }

      for (int j = 0; j < Ycount; j++)
      {
        for (int i = 0; i < Xcount; i++)
        {
          int vertexIndexA, vertexIndexB, vertexIndexC, vertexIndexD;

          var point0X = i * cellWidth;
          var point0Y = j * cellHeight;

          vertexIndexA = mesh.Vertices.Add(point0X, point0Y, 0);
          vertexIndexB = mesh.Vertices.Add(point0X + cellWidth, point0Y, 0);
          vertexIndexC = mesh.Vertices.Add(point0X + cellWidth, point0Y + cellHeight, 0);
          vertexIndexD = mesh.Vertices.Add(point0X, point0Y + cellHeight, 0);
          // The quad winds A→B→C→D counter-clockwise from +Z.
          mesh.Faces.AddFace(vertexIndexA, vertexIndexB, vertexIndexC, vertexIndexD);

          // Four colours per cell match the four vertices just added.
          for (int k = 0; k < 4; k++)
          {
            mesh.VertexColors.Add(colors[gridColorIndex]);
          }

          gridColorIndex++;
        }
      }
      mesh.Normals.ComputeNormals();
      mesh.Compact();

      return mesh;
    }
  }
}
