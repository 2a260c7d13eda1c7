using System;

namespace AlnoVel.Core.Utility
{
    public class LinearInterpolator
    {
        /// <summary>
        /// Initializes an instance of a new LinearInterpolator.
        /// </summary>
        /// <param name="valueA">The first value to interpolate</param>
        /// <param name="valueB">The second value to interpolate</param>
        /// <param name="weightA">The weighting of value a</param>
        /// <param name="weightB">The weighting of value b</param>
        public LinearInterpolator(double valueA, double valueB, double weightA = 1.0, double weightB = 1.0)
        {
            // Equal values would leave a zero-width range.
            if (valueA == valueB)
                throw new ArgumentException("Cannot interpolate between the same values.");

            // Only exactly 0 is rejected; negative weights pass.
            if (weightA == 0 || weightB == 0)
                throw new ArgumentException("Weights cannot be 0.");

            // Values are swapped so that V1 <= V2, and their weights with them. For (5, 2,
            // weightA 3), V1=2, V2=5 and W2=3.
            if (valueA > valueB)
            {
                var t = valueA;
                valueA = valueB;
                valueB = t;
                t = weightA;
                weightA = weightB;
                weightB = t;
            }

            V1 = valueA;
            V2 = valueB;
            W1 = weightA;
            W2 = weightB;
        }

        /// <summary>
        /// Returns the first sample value.
        /// </summary>
        public double V1 { get; private set; }

        /// <summary>
        /// Returns the second sample value
        /// </summary>
        public double V2 { get; private set; }

        /// <summary>
        /// Returns the inverse influence of the first sample value.
        /// </summary>
        public double W1 { get; private set; }

        /// <summary>
        /// Returns the inverse influence of the second sample value.
        /// </summary>
        public double W2 { get; private set; }

        public bool Contains(double value) => value >= this.V1 && value <= this.V2;

        /// <summary>
        /// Weights each sample by W over its squared distance to value. Values outside [V1, V2]
        /// throw.
        /// </summary>
        public double Interpolate(double value)
        {
            if (Contains(value))
            {
                var dx1 = value - V1;
                var dx2 = V2 - value;

                // Exact hits return early, which avoids dividing by a zero distance below.
                if (dx1 == 0) return V1;
                if (dx2 == 0) return V2;

                //To interpolate between the sample values, it has to figure out the weighted values
                //of the samples based on how close the give value is to each.
                var ww1 = W1 / (dx1 * dx1);
                var ww2 = W2 / (dx2 * dx2);

                // For V1=0, V2=10, weights 1 and value 2: ww1=1/4, ww2=1/64, so the result is
                // 0.15625/0.265625 ≈ 0.588.
                var weightedSum = V1 * ww1 + V2 * ww2;
                var weightSum = ww1 + ww2;

                return weightedSum / weightSum;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Given value does not exist in range.");
            }
        }
    }
}
