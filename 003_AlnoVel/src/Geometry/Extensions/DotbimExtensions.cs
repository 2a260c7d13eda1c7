/*
 * Produces a dotbim mesh transformed by a matrix: the source is wrapped in an InfraMesh,
 * transformed, then converted back with default rounding digits.
 */
using System.Runtime.CompilerServices;
using dotbim;
using AlnoVel.Geometry;
using Speckle.DoubleNumerics;

namespace AlnoVel.Geometry.Extensions
{
    public static class DotbimExtensions
    {
        public static dotbim.Mesh GetTransformed(this dotbim.Mesh source, Matrix4x4 matrix)
        {
            var mesh = new InfraMesh(source);
            mesh.Transform(matrix);
            return mesh.ToDotbimMesh(InfraMesh.DefaultRoundingDigits);
        }
    }
}
