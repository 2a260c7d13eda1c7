/*
 * Maps a number to a color by blending between evenly spaced hex color stops laid out from a
 * minimum to a maximum. GradientColor parses and prints six-digit hex colors. GradientMap converts
 * the stops once in its constructor, and GetColor finds the two stops around a value and blends
 * each channel linearly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AlnoVel.Core
{
    public class GradientColor
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public GradientColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// The leading '#' is optional. Only the first six hex digits are read, so anything after
        /// them is ignored, and fewer than six throws from Substring.
        /// </summary>
        public static GradientColor FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            byte r = System.Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = System.Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = System.Convert.ToByte(hex.Substring(4, 2), 16);
            return new GradientColor(r, g, b);
        }

        public string ToHex()
        {
            // Produces uppercase, zero-padded pairs, e.g. R=10, G=255, B=0 gives #0AFF00.
            return $"#{R:X2}{G:X2}{B:X2}";
        }
    }

    public class GradientMap
    {
        private List<GradientColor> colors;
        private double minValue;
        private double maxValue;

        public GradientMap(List<string> hexColors, double min, double max)
        {
            colors = hexColors.Select(GradientColor.FromHex).ToList();
            minValue = min;
            maxValue = max;
        }

        /// <summary>
        /// NaN and values at or below min map to the first stop, and values at or above max to the
        /// last. Example with three stops, min 0, max 10 and value 7.5: position 0.75, step 0.5,
        /// index 1, t 0.5, so the result lies halfway between the second and third stops.
        /// </summary>
        public Color GetColor(double value)
        {
            // Handle out-of-range values
            if (double.IsNaN(value)) return Color.FromArgb(colors.First().R, colors.First().G, colors.First().B);
            if (value <= minValue)
                return Color.FromArgb(colors.First().R, colors.First().G, colors.First().B);
            if (value >= maxValue)
                return Color.FromArgb(colors.Last().R, colors.Last().G, colors.Last().B);

            // Calculate the position in the gradient
            double range = maxValue - minValue;
            double position = (value - minValue) / range;

            // Find the two colors to interpolate between
            int segmentCount = colors.Count - 1;
            double step = 1.0 / segmentCount;
            int index = (int)(position / step);
            int nextIndex = index + 1;

            // Calculate the interpolation value
            double t = (position - (index * step)) / step;

            return InterpolateColor(colors[index], colors[nextIndex], t);
        }

        private Color InterpolateColor(GradientColor color1, GradientColor color2, double t)
        {
            // The byte cast truncates, so halfway from 0 to 255 gives 127. Since t lies in [0, 1),
            // each channel stays between the two stops' values.
            byte r = (byte)(color1.R + t * (color2.R - color1.R));
            byte g = (byte)(color1.G + t * (color2.G - color1.G));
            byte b = (byte)(color1.B + t * (color2.B - color1.B));
            return Color.FromArgb(r, g, b);
        }
    }
}
