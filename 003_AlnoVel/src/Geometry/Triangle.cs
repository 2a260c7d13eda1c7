/*
 * A triangle given as three vertex indices plus an optional color, with indexed access for loops
 * and in-place winding reversal.
 */
using System;
using Speckle.DoubleNumerics;

namespace AlnoVel.Geometry
{
    public struct Triangle
    {
        public int A;
        public int B;
        public int C;
        public ColorRGBA? Color;

        /// <summary>
        /// Maps 0, 1 and 2 to A, B and C; any other index throws ArgumentOutOfRangeException on
        /// both get and set.
        /// </summary>
        public int this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return A;
                    case 1: return B;
                    case 2: return C;
                    default: throw new ArgumentOutOfRangeException(nameof(i));
                }
            }
            set
            {
                switch (i)
                {
                    case 0: A = value; break;
                    case 1: B = value; break;
                    case 2: C = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(i));
                }
            }
        }

        public Triangle(int a, int b, int c)
        {
            A = a; B = b; C = c;
            Color = null;
        }

        /// <summary>
        /// Swaps B and C, reversing the winding while A stays first, so (0,1,2) becomes (0,2,1) and
        /// the cross-product normal points the other way.
        /// </summary>
        public void Flip()
        {
            int temp = C;
            C = B;
            B = temp;
        }
    }
}
