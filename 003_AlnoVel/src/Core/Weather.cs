using Newtonsoft.Json;
using System;

namespace AlnoVel.Core
{
    /// <summary>
    /// Minimal reference to a weather dataset. Id is the key used for
    /// AnalysisVisualizationSettings.Local.
    /// </summary>
    public class Weather
    {
        /// <summary>
        /// Weather Id based on DAO.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Indicates that the weather is private.
        /// </summary>
        [JsonProperty("private")]
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// Strings default to empty and numbers to their type's MinValue. A missing field can then be
    /// told apart from a real 0, such as elevation 0 m or time zone 0, so check for MinValue before
    /// use.
    /// </summary>
    public class WeatherLocation
    {
        /// <summary>
        /// Weather Id based on DAO.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// City Name
        /// </summary>
        [JsonProperty("city")]
        public string City { get; set; } = string.Empty;

        /// <summary>
        /// State Name
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Country Name
        /// </summary>
        [JsonProperty("country")]
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// Weather Station Latitude
        /// </summary>
        [JsonProperty("latitude")]
        public float Latitude { get; set; } = float.MinValue;

        /// <summary>
        /// Weather Station Longitude
        /// </summary>
        [JsonProperty("longitude")]
        public float Longitude { get; set; } = float.MinValue;

        /// <summary>
        /// Weather Station Time Zone
        /// </summary>
        [JsonProperty("time_zone")]
        public int TimeZone { get; set; } = int.MinValue;

        /// <summary>
        /// Weather Station Elevation in meters
        /// </summary>
        [JsonProperty("elevation")]
        public int Elevation { get; set; } = int.MinValue;

        /// <summary>
        /// Weather Station WMO ID
        /// </summary>
        [JsonProperty("station_id")]
        public string StationId { get; set; } = string.Empty;

        /// <summary>
        /// Weather Station Source
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; } = string.Empty;
    }
}
