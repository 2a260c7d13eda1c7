using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using AlnoVel.Geometry.Extensions;

namespace AlnoVel.Geometry
{
  public static class GeometryHelper
  {
    public class Vector3Comparer : IEqualityComparer<Speckle.DoubleNumerics.Vector3>
    {
      private readonly double tol;
      public Vector3Comparer(double tol) { this.tol = tol; }

      /// <summary>
      /// Each axis is compared separately with a strict less-than, so a difference of exactly tol
      /// counts as different.
      /// </summary>
      public bool Equals(Speckle.DoubleNumerics.Vector3 a, Speckle.DoubleNumerics.Vector3 b) =>
          System.Math.Abs(a.X - b.X) < tol &&
          System.Math.Abs(a.Y - b.Y) < tol &&
          System.Math.Abs(a.Z - b.Z) < tol;

      /// <summary>
      /// Points within tol of each other can land in neighbouring grid cells and hash differently,
      /// so near-duplicates that straddle a cell boundary are not merged. Equality is not
      /// transitive either, so which vertex wins depends on insertion order.
      /// </summary>
      public int GetHashCode(Speckle.DoubleNumerics.Vector3 v) =>
          // rough rounding grid so “nearby” values hash the same
          ((int)System.Math.Round(v.X / tol)) * 73856093 ^
          ((int)System.Math.Round(v.Y / tol)) * 19349663 ^
          ((int)System.Math.Round(v.Z / tol)) * 83492791;
    }

    #region Point transformations

    /// <summary>
    /// Applies a matrix transformation to an list of <see cref="Speckle.DoubleNumerics.Vector3"/> points.
    /// </summary>
    /// <param name="points">The <see cref="Speckle.DoubleNumerics.Vector3"/> points to transform.</param>
    /// <param name="matrix">The <see cref="Matrix4x4"/> transformation matrix to apply to the points.</param>
    /// <returns>The new array of points.</returns>
    public static List<Speckle.DoubleNumerics.Vector3> TransformPoints(IReadOnlyList<Speckle.DoubleNumerics.Vector3> points, Speckle.DoubleNumerics.Matrix4x4 matrix)
    {
      if (points == null) return null;

      // The copy is made before the identity check so callers always get a new list they can
      // modify without touching the input.
      var worldPoints = new List<Speckle.DoubleNumerics.Vector3>(points);
      if (matrix.IsIdentity)
        return worldPoints;    // cheap out

      // Each point is written into the copied list, so the input list keeps its values.
      for (int i = 0; i < points.Count; i++)
        worldPoints[i] = Speckle.DoubleNumerics.Vector3.Transform(points[i], matrix);

      return worldPoints;
    }

    /// <summary>
    /// Applies a matrix transformation to a list of <see cref="Speckle.DoubleNumerics.Vector3"/> points in place.
    /// </summary>
    public static void TransformPointsInPlace(IList<Speckle.DoubleNumerics.Vector3> points, Speckle.DoubleNumerics.Matrix4x4 matrix)
    {
      // A null list or an identity matrix leaves the points untouched.
      if (points == null || matrix.IsIdentity) return;
      for (int i = 0; i < points.Count; i++)
        points[i] = Speckle.DoubleNumerics.Vector3.Transform(points[i], matrix);
    }

    /// <summary>
    /// Scales a list of <see cref="Speckle.DoubleNumerics.Vector3"/> points to fit within a target size.
    /// Maintains the points center position.
    /// </summary>
    public static List<Speckle.DoubleNumerics.Vector3> ScaleToSize(IList<Speckle.DoubleNumerics.Vector3> points, Speckle.DoubleNumerics.Vector3 size)
    {
      if (points == null) return null;

      var worldPoints = new List<Speckle.DoubleNumerics.Vector3>(points);

      ScaleToSizeInPlace(worldPoints, size);

      return worldPoints;
    }

    /// <summary>
    /// Scales a list of <see cref="Speckle.DoubleNumerics.Vector3"/> points to fit within a target size.
    /// Maintains the points center position.
    /// </summary>
    public static void ScaleToSizeInPlace(IList<Speckle.DoubleNumerics.Vector3> points, Speckle.DoubleNumerics.Vector3 size)
    {
      if (points == null) return;

      // CalculateBounds throws on an empty list, so an empty points list fails here and not as a
      // no-op.
      var bounds = CalculateBounds(points.ToList());
      var targetBounds = Bounds.Create(bounds.Center, new Speckle.DoubleNumerics.Vector3(size.X, size.Y, size.Z));

      // A zero extent on any axis in the current bounds can give an infinite or NaN scale for that
      // axis, for example for points that all lie in one plane.
      var scales = bounds.CalculateScaleFactor(targetBounds);
      // Scaling about the bounds center keeps the center fixed. For bounds 0..2 on X and a size of
      // 4 on X, the scale is 2 and the points end up at -1..3.
      var scaleMatrix = Speckle.DoubleNumerics.Matrix4x4.CreateScale(scales, bounds.Center);
      for (int i = 0; i < points.Count; i++)
        points[i] = Speckle.DoubleNumerics.Vector3.Transform(points[i], scaleMatrix);
    }

    /// <summary>
    /// Scales a list of points around a position.
    /// </summary>
    public static List<Speckle.DoubleNumerics.Vector3> ScalePointsAroundPosition(IList<Speckle.DoubleNumerics.Vector3> points, Speckle.DoubleNumerics.Vector3 position, Speckle.DoubleNumerics.Vector3 scales)
    {
      if (points == null) return null;

      var worldPoints = new List<Speckle.DoubleNumerics.Vector3>(points);

      if (scales == Speckle.DoubleNumerics.Vector3.One)
        return worldPoints;

      // The matrix maps position to itself. For position 1, scale 2 and point 3, the result is 1 +
      // (3 - 1) * 2 = 5.
      var scaleMatrix = Speckle.DoubleNumerics.Matrix4x4.CreateScale(scales, position);
      for (int i = 0; i < points.Count; i++)
        worldPoints[i] = Speckle.DoubleNumerics.Vector3.Transform(points[i], scaleMatrix);

      return worldPoints;
    }
    #endregion

    #region Triangle Calculations


    /// <summary>
    /// Returns the normalized Ortho-Normal of a triangle.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Speckle.DoubleNumerics.Vector3 CalculateNormal(Speckle.DoubleNumerics.Vector3 a, Speckle.DoubleNumerics.Vector3 b, Speckle.DoubleNumerics.Vector3 c)
    {
      var ab = b - a;
      var ac = c - a;
      // With collinear or coincident vertices the cross product is zero and normalizing it gives
      // NaN components.
      return Speckle.DoubleNumerics.Vector3.Normalize(Speckle.DoubleNumerics.Vector3.Cross(ab, ac));
    }

    /// <summary>
    /// Determines whether the <see cref="Triangle"/> is degenerate; the triangle is only a line or a point.
    /// <para>
    /// Degenerate triangles have no winding order, no normal.
    /// </para>
    /// </summary>
    /// <returns><c>true</c> if the specified <see cref="Triangle"/> is degenerate, <c>false</c> otherwise.</returns>
    public static bool IsDegenerateTriangle(
      Speckle.DoubleNumerics.Vector3 a,
      Speckle.DoubleNumerics.Vector3 b,
      Speckle.DoubleNumerics.Vector3 c,
      double epsilon = VectorExtensions.EpsilonCoarse)
    {
      // quick test: identical or nearly identical vertices
      if (a.AlmostEqual(b, VectorExtensions.EpsilonCoarse) || b.AlmostEqual(c, VectorExtensions.EpsilonCoarse) || c.AlmostEqual(a, VectorExtensions.EpsilonCoarse))
        return true;

      // geometric test: nearly collinear / zero-area
      if (AreRoughlyCollinear(a, b, c, epsilon))
        return true;

      // extra robust check using signed area (less tolerant)
      if (CalculateSignedArea(a, b, c) < epsilon * epsilon)
        return true;

      // The checks run from cheapest to most expensive. Vertices that coincide within 1e-6 return
      // early whatever epsilon is, because that first test does not use the epsilon parameter.
      return false;
    }

    /// <summary>
    /// Calculates the signed area of the parallelogram defined by the 0, 1, 2 edges vectors.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double CalculateSignedArea(Speckle.DoubleNumerics.Vector3 a, Speckle.DoubleNumerics.Vector3 b, Speckle.DoubleNumerics.Vector3 c)
    {
      var ab = b - a;
      var ac = c - a;
      var cross = Speckle.DoubleNumerics.Vector3.Cross(ab, ac);
      // The cross product length is the parallelogram area and half of it is the triangle area.
      // This value is never negative, so it does not carry the orientation. Use the winding-order
      // method for that.
      return 0.5d * cross.Length();
    }

    /// <summary>
    /// Determines the <see cref="WindingOrder"/> of a triangle.
    /// </summary>
    /// <param name="a">The first vertex.</param>
    /// <param name="b">The second vertex.</param>
    /// <param name="c">the third vertex.</param>
    /// <param name="referenceNormal">The reference normal to compare the winding order against.</param>
    /// <returns>A <see cref="WindingOrder"/> value indicating the winding order of the triangle.</returns>
    public static WindingOrder CalculateWindingOrder(Speckle.DoubleNumerics.Vector3 a, Speckle.DoubleNumerics.Vector3 b, Speckle.DoubleNumerics.Vector3 c, Speckle.DoubleNumerics.Vector3 referenceNormal)
    {
      // Compute edge vectors
      var ab = b - a;
      // Swapping b and c flips the sign of the dot product, which swaps the two winding results.
      var ac = c - a;

      // Compute the cross product of the edges
      var cross = Speckle.DoubleNumerics.Vector3.Cross(ab, ac);

      // Compute dot product of cross product with the reference normal
      var dotProduct = Speckle.DoubleNumerics.Vector3.Dot(cross, referenceNormal);

      // The cross product is not normalized, so this threshold scales with both edge lengths and
      // with the length of referenceNormal.
      const double Epsilon = 1e-6f;
      if (dotProduct > Epsilon)
        return WindingOrder.CounterClockwise;

      if (dotProduct < -Epsilon)
        return WindingOrder.Clockwise;

      // Points are collinear, no defined winding order
      return WindingOrder.Collinear;
    }
    #region 2D

    /// <summary>
    /// Calculates the <see cref="Bounds"/> containing all points in a given list.
    /// </summary>
    /// <param name="points">The <see cref="Speckle.DoubleNumerics.Vector3"/> point collection to traverse.</param>
    /// <returns></returns>
    public static Bounds CalculateBounds(IReadOnlyList<Speckle.DoubleNumerics.Vector3> points)
    {
      // An empty list is rejected here. Starting from infinities means that without points the
      // result would otherwise be an inverted box.
      if (points == null || points.Count == 0)
        throw new ArgumentException("Vertex list cannot be null or empty");

      var min = new Speckle.DoubleNumerics.Vector3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
      var max = new Speckle.DoubleNumerics.Vector3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);

      foreach (var point in points)
      {
        min = Speckle.DoubleNumerics.Vector3.Min(min, point);
        max = Speckle.DoubleNumerics.Vector3.Max(max, point);
      }

      return new Bounds(min, max);
    }


    /// <summary>
    /// Calculates the signed area of a polygon from its <see cref="Speckle.DoubleNumerics.Vector2"/> points.
    /// <para>
    /// This is an n-dimensional (2d here), O(n) algorithm from
    /// <see href="https://www.mathopenref.com/coordpolygonarea2.html"/>
    /// </para>
    /// </summary>
    /// <param name="points"></param>
    public static double CalculateSignedArea(IReadOnlyList<Speckle.DoubleNumerics.Vector2> points)
    {
      // This is the shoelace formula. The modulo closes the polygon by pairing the last vertex
      // with the first. For the unit square (0,0),(1,0),(1,1),(0,1) it gives +1, which is
      // counter-clockwise in a Y-up frame.
      var sum = 0d;
      // An empty list gives an area of 0, and a null list throws.
      var numVertices = points.Count;
      for (var i = 0; i < numVertices; i++)
      {
        var vert = points[i];
        var vertJ = points[(i + 1) % numVertices];

        sum += (vert.X * vertJ.Y) - (vertJ.X * vert.Y);
      }

      return sum / 2d;
    }

    /// <summary>
    /// Determines the <see cref="WindingOrder"/> of a collection of points.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static WindingOrder CalculateWindingOrder(IReadOnlyList<Speckle.DoubleNumerics.Vector2> points)
    {
      // This is an absolute threshold on area, so very small polygons with valid winding are
      // reported as Collinear.
      const double Epsilon = 1e-6f;

      var area = CalculateSignedArea(points);
      // Check area against epsilon to determine winding
      if (area > Epsilon)
        return WindingOrder.CounterClockwise;

      if (area < -Epsilon)
        return WindingOrder.Clockwise;

      // Points are collinear, no defined winding order
      return WindingOrder.Collinear;
    }
    #endregion
    #endregion

    #region Lists

    /// <summary>
    /// Returns a list of lists where each inner list have the specified maximum length.
    /// </summary>
    public static List<T[]> GroupByLength<T>(IList<T> flat, int groupLength)
    {
      if (groupLength <= 0)
        throw new ArgumentException("groupLength must be greater than zero.");

      var rList = new List<T[]>();
      for (var i = 0; i < flat.Count; i += groupLength)
      {
        // Only the last chunk can be shorter. Ten items with groupLength 4 give chunks of 4, 4 and
        // 2.
        var chunkLength = Math.Min(groupLength, flat.Count - i);
        var chunk = new T[chunkLength];

        for (int j = 0; j < chunkLength; j++)
          chunk[j] = flat[i + j];

        rList.Add(chunk);
      }

      return rList;
    }

    #endregion

    #region Bool Helpers

    /// <summary>
    /// Check if a triangle is roughly a line.
    /// </summary>
    public static bool AreRoughlyCollinear(Speckle.DoubleNumerics.Vector3 a, Speckle.DoubleNumerics.Vector3 b, Speckle.DoubleNumerics.Vector3 c, double epsilon = VectorExtensions.EpsilonCoarse)
    {
        // Both edges start at a, and the squared length of their cross product is compared with
        // epsilon squared. This is twice the triangle area squared, so the test depends on edge
        // lengths and not only on angles.
        return Speckle.DoubleNumerics.Vector3.Cross(a - b, a - c).LengthSquared() < epsilon * epsilon;
    }
    #endregion

    #region Merging (welding, optimization)

    /// <summary>
    /// Collapses duplicate vertices (within tolerance) and removes unused ones.
    /// Triangle index buffer is remapped automatically.
    /// </summary>
    public static void WeldVertices(
        IReadOnlyList<Speckle.DoubleNumerics.Vector3> vertsIn,
        IReadOnlyList<Triangle> trisIn,
        out List<Speckle.DoubleNumerics.Vector3> vertsOut,
        out List<Triangle> trisOut,
        double tolerance = VectorExtensions.EpsilonCoarse)
    {
      vertsOut = new List<Speckle.DoubleNumerics.Vector3>();
      trisOut = new List<Triangle>(trisIn.Count);

      var map = new Dictionary<Speckle.DoubleNumerics.Vector3, int>(new Vector3Comparer(tolerance));

      foreach (var tri in trisIn)
      {
        // Triangle is copied by value and then its indices are overwritten, so the input triangles
        // are left unchanged.
        var newTri = tri;

        for (int k = 0; k < 3; k++)
        {
          // Only vertices that some triangle references are copied, so unreferenced input vertices
          // drop out. The output order follows the first time each vertex is used.
          var p = vertsIn[tri[k]];
          if (!map.TryGetValue(p, out var newIdx))
          {
            newIdx = vertsOut.Count;
            vertsOut.Add(p);
            map[p] = newIdx;
          }
          newTri[k] = newIdx;
        }
        trisOut.Add(newTri);
      }
    }

    public static void WeldVertices(
    IReadOnlyList<Speckle.DoubleNumerics.Vector3> vertsIn,
    IReadOnlyList<int> indicesIn,
    out List<Speckle.DoubleNumerics.Vector3> vertsOut,
    out List<int> indicesOut,
    double tolerance = VectorExtensions.EpsilonCoarse)
    {
      vertsOut = new List<Speckle.DoubleNumerics.Vector3>();
      indicesOut = new List<int>(indicesIn.Count);

      var map = new Dictionary<Speckle.DoubleNumerics.Vector3, int>(new Vector3Comparer(tolerance));

      // The output has one index per input index, so the triangle structure is kept. Welding can
      // still turn triangles degenerate when their corners fall within tolerance of each other.
      for (int i = 0; i < indicesIn.Count; i++)
      {
        var p = vertsIn[indicesIn[i]];

        if (!map.TryGetValue(p, out var newIdx))
        {
          newIdx = vertsOut.Count;
          vertsOut.Add(p);
          map[p] = newIdx;
        }

        indicesOut.Add(newIdx);
      }
    }

    #endregion


    #region Numeric Clamps
    /// <summary>
    /// Clamps the value to max or min.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Clamp(int value, int min, int max)
    {
      // No check ensures that min <= max. If min > max, a value below min returns min.
      if (value < min)
        value = min;
      else if (value > max)
        value = max;
      return value;
    }

    /// <summary>
    /// Clamps the value to max or min and returns as a byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte ClampToByte(int value)
    {
      // Clamping happens before the cast, so out-of-range values saturate at 0 or 255 instead of
      // wrapping. For example, 300 becomes 255.
      return (byte)Clamp(value, byte.MinValue, byte.MaxValue);
    }

    /// <summary>
    /// Clamps the value to max or min.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp(float value, float min, float max)
    {
      if (value < min)
        value = min;
      else if (value > max)
        value = max;
      return value;
    }

    /// <summary>
    /// Clamps the value between 0 and 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp01(float value)
    {
      return Clamp(value, 0f, 1f);
    }

    /// <summary>
    /// Clamps the value to max or min.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp(double value, double min, double max)
    {
      if (value < min)
        value = min;
      else if (value > max)
        value = max;
      return value;
    }

    /// <summary>
    /// Clamps the value between 0 and 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp01(double value)
    {
      return Clamp(value, 0.0f, 1.0f);
    }
    #endregion
  }

}
