using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AlnoVel.Core.Utility
{
    public class GradientInterpolator
    {
        /// <summary>
        /// Returns the input colors
        /// </summary>
        public Color[] Colors { get; private set; }

        /// <summary>
        /// Returns the weights of the colors
        /// </summary>
        public double[] Weights { get; private set; }

        /// <summary>
        /// Returns the Mappings
        /// </summary>
        public LinearInterpolator[] BucketInterpolators { get; private set; }

        public GradientInterpolator(IEnumerable<Color> colors)
        {
            Colors = colors.ToArray();
            // Every colour starts with weight 1.0.
            Weights = Enumerable.Repeat(1.0, Colors.Length).ToArray();
            // One slot per adjacent colour pair, each null until assigned. An empty colour
            // sequence gives length -1, and creating the array throws.
            BucketInterpolators = new LinearInterpolator[Colors.Length - 1];
        }
    }
}
