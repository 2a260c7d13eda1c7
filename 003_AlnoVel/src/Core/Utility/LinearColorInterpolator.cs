using System;
using System.Drawing;

namespace AlnoVel.Core.Utility
{
    /// <summary>
    /// Holds two colours and their weights; it does no interpolation itself.
    /// </summary>
    public class LinearColorInterpolator
    {
        public LinearColorInterpolator(Color startColor, Color endColor, double startWeight = 1.0, double endWeight = 1.0)
        {
            // Start and end must differ under Color's equality.
            if (startColor == endColor)
                throw new ArgumentException("Cannot interpolate between the same Colors.");

            // Weights must be strictly positive, whereas LinearInterpolator rejects only 0.
            if (startWeight <= 0 || endWeight <= 0)
                throw new ArgumentException("Weights cannot be 0.");

            StartColor = startColor;
            EndColor = endColor;
            StartWeight = startWeight;
            EndWeight = endWeight;
        }

        /// <summary>
        /// Returns the start color of the interpolation
        /// </summary>
        public Color StartColor { get; private set; }

        /// <summary>
        /// Returns the end color of the interpolation
        /// </summary>
        public Color EndColor { get; private set; }

        /// <summary>
        /// Returns the inverse influence of the start color.
        /// </summary>
        public double StartWeight { get; private set; }

        /// <summary>
        /// Returns the inverse influence of the end color.
        /// </summary>
        public double EndWeight { get; private set; }
    }
}
