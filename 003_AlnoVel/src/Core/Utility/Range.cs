using System;

namespace AlnoVel.Core.Utility
{
    public class Range
    {
        private double _min = double.MinValue;
        private double _max = double.MaxValue;

        public Range(double min, double max, bool maxInclusive = false)
        {
            _min = min;
            // Both bounds are inclusive anyway. With maxInclusive, Range(0, 10, true) also
            // contains 10.5 and 11.
            if (maxInclusive) max += 1;
            _max = max;
        }

        public bool Contains(double value)
        {
            return (_min <= value && value <= _max);
        }
    }
}
