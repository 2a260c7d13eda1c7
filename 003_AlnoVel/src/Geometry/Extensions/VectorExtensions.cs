using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Speckle.DoubleNumerics;
using dotbimVector = dotbim.Vector;

namespace AlnoVel.Geometry.Extensions;

public static class VectorExtensions
{
    /// <summary>
    /// Written as a float literal, so the stored double is the float nearest 1e-6 rather than
    /// exactly 1e-6.
    /// </summary>
    public const double EpsilonCoarse = 1e-6f;
    public const int DefaultRoundingDigits = 12;
    /// <summary>
    /// 180f is exactly representable as a float, so this equals 180 / pi, about 57.29578.
    /// </summary>
    public const double RadiansToDegrees = 180f / Math.PI;

    /// <summary>
    /// Transforms a list of coordinate values into a vector list with the given matrix transformation applied.
    /// </summary>
    public static List<Vector3> ToVector3List(
        this List<double> coordinates,
        Matrix4x4? matrix = null
    )
    {
        // Reserves one slot per complete triple, so 7 values give capacity 2; any trailing one or
        // two values never form a vector and are dropped.
        var vertices = new List<Vector3>(coordinates.Count / 3);
        // The index points at the z of each triple, so the loop stops before a partial triple:
        // with 8 values, i takes 2 and 5 and then 8 ends the loop.
        for (int i = 2; i < coordinates.Count; i += 3)
        {
            var x = coordinates[i - 2];
            var y = coordinates[i - 1];
            var z = coordinates[i];
            // The matrix is applied as a point transform, so any translation in it moves every
            // vertex.
            var v =
                matrix != null
                    ? Vector3.Transform(new Vector3(x, y, z), (Matrix4x4)matrix)
                    : new Vector3(x, y, z);
            vertices.Add(v);
        }

        return vertices;
    }

    /// <summary>
    /// Converts a vector3 list into a single flat number array.
    /// </summary>
    public static List<double> ToFlatDoubleList(
        this List<Vector3> vertices,
        Matrix4x4? matrix = null
    )
    {
        // Output is always exactly three values per vertex in X, Y, Z order, which ToVector3List
        // reads back in the same grouping.
        var coordinates = new List<double>(3 * vertices.Count);
        for (int i = 0; i < vertices.Count; i++)
        {
            var v = matrix != null ? Vector3.Transform(vertices[i], (Matrix4x4)matrix) : vertices[i];

            coordinates.Add(v.X);
            coordinates.Add(v.Y);
            coordinates.Add(v.Z);
        }

        return coordinates;
    }

    /// <summary>
    /// Converts a Dotbim <see cref="dotbimVector"/> struct to a Vector3.
    /// </summary>
    public static Vector3 ToVector3(this dotbimVector dotV)
    {
        return new Vector3(dotV.X, dotV.Y, dotV.Z);
    }

    /// <summary>
    /// Converts a Vector3 to a Dotbim <see cref="dotbimVector"/> struct.
    /// </summary>
    public static dotbimVector ToDotbimVector(this Vector3 v3)
    {
        return new dotbimVector { X = v3.X, Y = v3.Y, Z = v3.Z };
    }

    /// <summary>
    /// Converts a Dotbim rotation struct to a Quaternion.
    /// </summary>
    public static Quaternion ToQuaternion(this dotbim.Rotation rotation)
    {
        return new Quaternion(rotation.Qx, rotation.Qy, rotation.Qz, rotation.Qw);
    }

    /// <summary>
    /// Converts a Quaternion to a Dotbim rotation struct.
    /// </summary>
    public static dotbim.Rotation ToDotbimRotation(this Quaternion q)
    {
        return new dotbim.Rotation { Qx = q.X, Qy = q.Y, Qz = q.Z, Qw = q.W };
    }

    /// <summary>
    /// Roll (X), pitch (Y) and yaw (Z) of a unit quaternion, in degrees.
    /// </summary>
    public static Vector3 ToEulerAnglesDegrees(this Quaternion q)
    {
        double roll = Math.Atan2(2 * (q.W * q.X + q.Y * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y));
        double pitch = Math.Asin(Clamp(2 * (q.W * q.Y - q.Z * q.X), -1.0, 1.0));
        double yaw = Math.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.Y * q.Y + q.Z * q.Z));
        return new Vector3(roll, pitch, yaw) * RadiansToDegrees;
    }

    /// <summary>
    /// Checks if a double[] array has a matching vector 2 length.
    /// </summary>
    public static bool IsValidVector2(this double[] array) => array.Length == 2;

    /// <summary>
    /// Checks if a double[] array has a matching vector 3 length.
    /// </summary>
    public static bool IsValidVector3(this double[] array) => array.Length == 3;

    /// <summary>
    /// Checks if a double[] array has a matching vector 4 length.
    /// </summary>
    public static bool IsValidVector4(this double[] array) => array.Length == 4;

    /// <summary>
    /// Converts a double[] array to a Vector2.
    /// </summary>
    /// <returns>A new Vector Two object</returns>
    /// <exception cref="ArgumentException">Size mismatch</exception>
    public static Vector2 ToVector2(this double[] array)
    {
        // A null array throws NullReferenceException from the length check, not ArgumentException.
        if (!array.IsValidVector2())
            throw new ArgumentException(
                "Array length missmatch. ToVector2() requires exactly two array elements"
            );

        return new Vector2(array[0], array[1]);
    }

    /// <summary>
    /// Converts a double[] array to a Vector3.
    /// </summary>
    /// <returns>A new Vector Three object</returns>
    /// <exception cref="ArgumentException">Size mismatch</exception>
    public static Vector3 ToVector3(this double[] array)
    {
        if (!array.IsValidVector3())
            throw new ArgumentException(
                "Array length missmatch. ToVector3() requires exactly three array elements"
            );

        return new Vector3(array[0], array[1], array[2]);
    }

    /// <summary>
    /// Converts a double[] array to a Vector4.
    /// </summary>
    /// <returns>A new Vector Four object</returns>
    /// <exception cref="ArgumentException">Size mismatch</exception>
    public static Vector4 ToVector4(this double[] array)
    {
        if (!array.IsValidVector4())
            throw new ArgumentException(
                "Array length missmatch. ToVector4() requires exactly four array elements"
            );

        return new Vector4(array[0], array[1], array[2], array[3]);
    }

    /// <summary>
    /// Convert a <see cref="double"/> array to a <see cref="Vector2"/>.
    /// If the array is not a valid it returns (0, 0) insead of throwing an exception.
    /// </summary>
    public static Vector2 ToVector2OrDefault(this double[] array)
    {
        // Only the length decides the fallback; a null array still throws because the length is
        // read first.
        return !array.IsValidVector2() ? Vector2.Zero : array.ToVector2();
    }

    /// <summary>
    /// Convert a <see cref="double"/> array to a <see cref="Vector3"/>.
    /// If the array is not a valid it returns (0, 0, 0) insead of throwing an exception.
    /// </summary>
    public static Vector3 ToVector3OrDefault(this double[] array)
    {
        return !array.IsValidVector3() ? Vector3.Zero : array.ToVector3();
    }

    /// <summary>
    /// Convert a <see cref="double"/> array to a <see cref="Vector4"/>.
    /// If the array is not a valid it returns (0, 0, 0, 0) insead of throwing an exception.
    /// </summary>
    public static Vector4 ToVector4OrDefault(this double[] array)
    {
        return !array.IsValidVector4() ? Vector4.Zero : array.ToVector4();
    }

    /// <summary>
    /// Converts a <see cref="Vector2"/> to a double[] array.
    /// </summary>
    public static double[] ToArray2(this Vector2 v2) => new[] { v2.X, v2.Y };

    /// <summary>
    /// Converts a <see cref="Vector3"/> to a double[] array.
    /// </summary>
    public static double[] ToArray3(this Vector3 v3) => new[] { v3.X, v3.Y, v3.Z };

    /// <summary>
    /// Converts a <see cref="Vector4"/> to a double[] array.
    /// </summary>
    public static double[] ToArray4(this Vector4 v4) => new[] { v4.X, v4.Y, v4.Z, v4.W };

    /// <summary>
    /// Converts a <see cref="Vector2"/> V(x, z) to a V(x, 0, z). It is not a direct conversion from 2D to 3D, rather a conversion from XZ to XY axis.
    /// </summary>
    public static Vector3 ToX0Z(this Vector2 v2) => new(v2.X, 0, v2.Y);

    /// <summary>
    /// Converts a <see cref="Vector2"/> V(x, y) to a V(x, y, 0).
    /// </summary>
    public static Vector3 ToXY0(this Vector2 v2) => new(v2.X, v2.Y, 0);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to V(x, 0, z).
    /// </summary>
    public static Vector3 ToX0Z(this Vector3 v) => new(v.X, 0, v.Z);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to V(x, y, 0).
    /// </summary>
    public static Vector3 ToXY0(this Vector3 v) => new(v.X, v.Y, 0);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to V(x, z, y).
    /// </summary>
    public static Vector3 ToXZY(this Vector3 v) => new(v.X, v.Z, v.Y);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to a <see cref="Vector2"/> V(x, z)
    /// </summary>
    public static Vector2 ToXZ(this Vector3 v) => new(v.X, v.Z);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to a <see cref="Vector2"/> V(x, y)
    /// </summary>
    public static Vector2 ToXY(this Vector3 v) => new(v.X, v.Y);

    /// <summary>
    /// Converts a <see cref="Vector3"/> V(x, y, z) to a <see cref="Vector2"/> V(y, z)
    /// </summary>
    public static Vector2 ToYZ(this Vector3 v) => new(v.Y, v.Z);

    /// <summary>
    /// Returns a Vector2 with the absolute value of each component.
    /// </summary>
    public static Vector2 Abs(this Vector2 v) => new(Math.Abs(v.X), Math.Abs(v.Y));

    /// <summary>
    /// Returns a Vector3 with the absolute value of each component.
    /// </summary>
    public static Vector3 Abs(this Vector3 v) => new(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));

    /// <summary>
    /// Returns a Vector4 with the absolute value of each component.
    /// </summary>
    public static Vector4 Abs(this Vector4 v) =>
        new(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z), Math.Abs(v.W));

    /// <summary>
    /// Rounds a Vector2 instance
    /// </summary>
    public static Vector2 Round(this Vector2 v, int decimalPlaces = 3) =>
        new(Math.Round(v.X, decimalPlaces), Math.Round(v.Y, decimalPlaces));

    /// <summary>
    /// Rounds a Vector3 instance
    /// </summary>
    public static Vector3 Round(this Vector3 v, int decimalPlaces = 3) =>
        new(
            Math.Round(v.X, decimalPlaces),
            Math.Round(v.Y, decimalPlaces),
            Math.Round(v.Z, decimalPlaces)
        );

    /// <summary>
    /// Rounds a Vector4 instance
    /// </summary>
    public static Vector4 Round(this Vector4 v, int decimalPlaces = 3) =>
        new(
            Math.Round(v.X, decimalPlaces),
            Math.Round(v.Y, decimalPlaces),
            Math.Round(v.Z, decimalPlaces),
            Math.Round(v.W, decimalPlaces)
        );

    /// <summary>
    /// Epsilon testing between 2 vector3 instances.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AlmostEqual(this Vector3 value, Vector3 other, double epsilon = EpsilonCoarse)
    {
        // Compares squared length with squared epsilon to avoid a square root; with the default
        // about 1e-6, points closer than that count as equal. The Abs does not change the length.
        return Vector3.Abs(value - other).LengthSquared() < epsilon * epsilon;
    }

    /// <summary>
    /// Gets the angle between 2 Vectors.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Angle(this Vector3 value, Vector3 other)
    {
        // Normalized dot products can drift slightly past ±1 from rounding, which would make Acos
        // return NaN, so the value is clamped first. A zero-length input still yields NaN from
        // Normalize. The result is in degrees, from 0 to 180.
        return Math.Acos(
                Vector3.Dot(Vector3.Normalize(value), Vector3.Normalize(other)).Clamp(-1.0, 1)
            )
            * RadiansToDegrees;
    }

    /// <summary>
    /// Checks if a Vector2 position lies between two other positions within a tolerance.
    /// </summary>
    public static bool IsBetween(
        this Vector2 position,
        Vector2 posA,
        Vector2 posB,
        double epsilon = EpsilonCoarse
    )
    {
        // For a point on segment AB the two distances add up to exactly |AB|; any point off the
        // segment gives a larger sum.
        var diff = Vector2.Distance(position, posA) + Vector2.Distance(position, posB);
        // The slack allowed is epsilon squared, not epsilon, so the default tolerance is about
        // 1e-12 in distance units.
        return diff - Vector2.Distance(posB, posA) <= epsilon * epsilon;
    }

    /// <summary>
    /// Checks if a Vector3 position lies between two other positions within a tolerance.
    /// </summary>
    public static bool IsBetween(
        this Vector3 position,
        Vector3 posA,
        Vector3 posB,
        double epsilon = EpsilonCoarse
    )
    {
        // Same rule as the 2D overload: the distance sum equals |AB| only on the segment, and the
        // tolerance is epsilon squared.
        var diff = Vector3.Distance(position, posA) + Vector3.Distance(position, posB);
        return diff - Vector3.Distance(posB, posA) <= epsilon * epsilon;
    }

    /// <summary>
    /// Clamps an <see cref="IComparable{T}"/> between a min and max.
    /// </summary>
    public static T Clamp<T>(this T val, T min, T max)
        where T : IComparable<T>
    {
        // Assumes min <= max; if they are swapped, values below min return min before the max test
        // runs.
        if (val.CompareTo(min) < 0)
            return min;
        if (val.CompareTo(max) > 0)
            return max;
        return val;
    }
}
