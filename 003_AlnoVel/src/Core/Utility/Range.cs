using System;

namespace AlnoVel.Core.Utility
{
    public class Range
    {
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        private bool _maxInclusive;

        public Range(double min, double max, bool maxInclusive = false)
        {
            _min = min;
            // The minimum is always inclusive; the maximum only with maxInclusive, so
            // Range(0, 10) holds 9.5 but not 10, and Range(0, 10, true) holds 10 but not 10.5.
            _maxInclusive = maxInclusive;
            _max = max;
        }

        public bool Contains(double value)
        {
            return (_min <= value && (value < _max || _maxInclusive && value == _max));
        }
    }
}
