namespace AlnoVel.Core.V2
{
    /// <summary>
    /// Wind Comfort Directions.
    /// </summary>
    public enum WindComfortDirections
    {
        /// <summary>
        /// The numeric values are the direction counts themselves.
        /// </summary>
        Four = 4,
        Eight = 8,
        Sixteen = 16
    }
}
