using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlnoVel.Core
{
    /// <summary>
    /// A wind data matrix is a collection of wind directions with their wind speeds.
    /// </summary>
    public class WindDataMatrix
    {
        /// <summary>
        /// Matrix of Wind Speeds.
        /// </summary>
        [JsonProperty("wind-data")]
        public WindDataItem[] WindData { get; set; }
    }

    /// <summary>
    /// A WindDataItem holds the wind speeds recorded for a wind direction.
    /// </summary>
    public class WindDataItem
    {
        /// <summary>
        /// One direction paired with the speeds recorded for it.
        /// </summary>
        [JsonProperty("direction")]
        public double WindDirection { get; set; }

        /// <summary>
        /// The constructor sets an empty list so deserialization fills it in place. An item without
        /// "speeds" keeps an empty list, not null.
        /// </summary>
        [JsonProperty("speeds")]
        public List<double> WindSpeeds { get; private set; }

        public WindDataItem()
        {
            WindSpeeds = new List<double>();
        }
    }
}
