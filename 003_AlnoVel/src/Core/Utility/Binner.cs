using System;

namespace AlnoVel.Core.Utility
{
    /// <summary>
    /// Bins has a private setter, so only this class can assign it.
    /// </summary>
    public class Binner
    {
        /// <summary>
        /// Gets the Range of bins
        /// </summary>
        public Range[] Bins { get; private set; }

        public Binner()
        {
        }

        public void Test()
        {
        }
    }
}
