namespace AlnoVel.Core.Analysis
{
    /// <summary>
    /// Wind Comfort Direction Count.
    /// </summary>
    public enum WindComfortDirectionCount
    {
        /// <summary>
        /// The values equal the direction counts; this mirrors WindComfortDirections.
        /// </summary>
        Four = 4,
        Eight = 8,
        Sixteen = 16
    }
}
