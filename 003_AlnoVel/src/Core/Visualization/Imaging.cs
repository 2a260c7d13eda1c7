using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace AlnoVel.Core.Visualization
{
    /// <summary>
    /// Provides utility methods for linear interpolation and color subdivision.
    /// This class is designed to help interpolate colors based on value ranges
    /// and subdivide colors into smaller segments for visualization purposes.
    /// Works independent of any geometric library.
    /// </summary>
    public class Imaging
    {

        /// <summary>
        /// Maps a value to a bin index in [0, numBins - 1]; values outside the range fall into the
        /// first or last bin. For example 7.5 in 0..10 with 4 bins gives binSize 2.5 and bin 3.
        /// </summary>
        public static int Binning(double value, double minValue, double maxValue, int numBins)
        {
            double binSize = (maxValue - minValue) / numBins;
            int bin = (int)((value - minValue) / binSize);
            // The clamp keeps value == maxValue in the last bin, since (max - min) / binSize
            // equals numBins exactly.
            return Math.Max(0, Math.Min(bin, numBins - 1));
        }

        /// <summary>
        /// Performs linear interpolation between a range of values and colors.
        /// </summary>
        /// <param name="value">The value to interpolate.</param>
        /// <param name="minValue">The minimum value of the range.</param>
        /// <param name="maxValue">The maximum value of the range.</param>
        /// <param name="colors">An array of colors to interpolate between.</param>
        /// <returns>The interpolated color.</returns>
        public static Color LinearInterpolation(double value, double minValue, double maxValue, Color[] colors)
        {
            // Clamp value between min and max.
            value = Math.Max(minValue, Math.Min(value, maxValue));

            // Calculate the number of segments based on the colors.
            int segmentCount = colors.Length - 1;
            // Needs at least two colors; with one color segmentCount is zero and the division
            // yields infinity. For 0..10 with 3 colors each segment spans 5.
            double segmentSize = (maxValue - minValue) / segmentCount;

            // Determine which segment of the range contains the value.
            int segmentIndex = (int)((value - minValue) / segmentSize);
            // Clamps to segmentCount - 1 so value == maxValue uses the last segment with t = 1
            // instead of indexing past the array.
            segmentIndex = Math.Max(0, Math.Min(segmentIndex, segmentCount - 1));

            // Calculate the range and local value within that segment.
            double rangeStartVal = minValue + segmentIndex * segmentSize;
            double rangeEndVal = rangeStartVal + segmentSize;

            // Example: value 7 in 0..10 with 3 colors lands in segment 1 (5..10), so t = 0.4
            // between colors[1] and colors[2].
            Color startColor = colors[segmentIndex];
            Color endColor = colors[segmentIndex + 1];

            // Calculate interpolation factor for the segment.
            double t = (value - rangeStartVal) / (rangeEndVal - rangeStartVal);
            t = Math.Max(0.0, Math.Min(1.0, t)); // Clamp between 0 and 1.

            // Perform linear interpolation for color channels.
            int r = (int)Math.Round((1 - t) * startColor.R + t * endColor.R, MidpointRounding.ToEven);
            int g = (int)Math.Round((1 - t) * startColor.G + t * endColor.G, MidpointRounding.ToEven);
            int b = (int)Math.Round((1 - t) * startColor.B + t * endColor.B, MidpointRounding.ToEven);

            // Alpha is always 255 here; any alpha in the input colors is dropped.
            return Color.FromArgb(r, g, b); // Return the interpolated color.
        }

        /// <summary>
        /// Subdivides a gradient defined by the provided colors into a specified number of segments.
        /// </summary>
        /// <param name="colors">A list of colors defining the gradient to subdivide.</param>
        /// <param name="numSegments">The number of segments to divide the gradient into.</param>
        /// <returns>A list of subdivided colors.</returns>
        public static List<Color> ColorSubdivision(List<Color> colors, int numSegments)
        {
            // numSegments must be at least 2: with 1, maxIndex is 0 and position 0/0 is NaN.
            // colors needs at least two entries so colors.Count - 2 is a valid index.
            int maxIndex = numSegments - 1;
            List<Color> subdividedColors = new List<Color>();

            for (int i = 0; i < numSegments; i++)
            {
                // Map i to the position in the gradient [0.0, colors.Count - 1].
                double gradientPos = (double)i / maxIndex * (colors.Count - 1);

                // Find the lower index in the gradient array.
                int lowerIndex = (int)Math.Floor(gradientPos);
                // Clamp to avoid out-of-range if i == maxIndex.
                lowerIndex = Math.Min(lowerIndex, colors.Count - 2);

                // The interpolation fraction between colors[lowerIndex] and colors[lowerIndex+1].
                double frac = gradientPos - lowerIndex;

                var color1 = colors[lowerIndex];
                var color2 = colors[lowerIndex + 1];
                // Default rounding here is to even, matching LinearInterpolation; alpha is again
                // set to 255.
                int r = (int)Math.Round((1.0 - frac) * color1.R + frac * color2.R);
                int g = (int)Math.Round((1.0 - frac) * color1.G + frac * color2.G);
                int b = (int)Math.Round((1.0 - frac) * color1.B + frac * color2.B);

                Color c = Color.FromArgb(r, g, b);
                subdividedColors.Add(c);
            }

            return subdividedColors;
        }
    }
}
