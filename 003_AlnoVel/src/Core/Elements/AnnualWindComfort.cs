using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AlnoVel.Core.Settings;
using Newtonsoft.Json;

namespace AlnoVel.Core.Elements
{
    /// <summary>
    /// Older annual wind comfort analysis whose wind data is fetched lazily on first read of
    /// WindData.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "CS0618", Justification = "Used for internal result parsing")]
    [Obsolete("Migrating to Pedestrian Wind Comfort")]
    public class AnnualWindComfort : BaseAnalysis
    {
        /// <summary>
        /// This is the default display name used when creating the annual wind comfort class.
        /// </summary>
        public const string DefaultDisplayName = "DEPRECATED: Annual Wind Comfort";

        /// <summary>
        /// Analysis IDs are the keys to the metadata/schema that the server
        /// uses to identify how to handle different analyses and what the response
        /// should look like.
        /// </summary>
        [JsonProperty("type")]
        public override string Type => "annual-wind-comfort";

        /// <summary>
        /// Criteria determines what wind comfort standard that AW Uses 
        /// </summary>
        [JsonProperty("criteria")]
        public WindComfortCriteria Criteria { get; set; }

        /// <summary>
        /// Dictates the number of cardinal directions the analysis should consider.
        /// </summary>
        [JsonProperty("top")]
        public DirectionFilter DirectionCount { get; set; } = DirectionFilter.Eight;

        /// <summary>
        /// This is the wind matrix 
        /// </summary>
        WindDataItem[] _windMatrix;

        /// <summary>
        /// This is the wind matrix 
        /// </summary>
        [JsonProperty("wind-data")]
        public WindDataItem[] WindData
        {
            get
            {
                // The first read, including one during JSON serialization, triggers a blocking
                // fetch sized by DirectionCount.
                if (_windMatrix == null)
                    TrySetWindMatrix();

                return _windMatrix;
            }
        }

        /// <summary>
        /// In the case of this particular parameter, we want to inherit
        /// from Categoricial for the ResultType, hence the new get :(
        /// </summary>
        [JsonIgnore]
        public override ResultType ResultType => ResultType.Categorical;

        /// <summary>
        /// Used by Json.NET and by the public constructor so the display name is always set.
        /// </summary>
        [JsonConstructor]
        private AnnualWindComfort()
        {
            this.DisplayName = DefaultDisplayName;
        }

        /// <summary>
        /// DirectionCount should be set before WindData is first read, because the fetched matrix
        /// depends on it and is kept once loaded.
        /// </summary>
        public AnnualWindComfort(WindComfortCriteria criteria, DirectionFilter directions) : this()
        {
            Criteria = criteria;
            DirectionCount = directions;
        }
        /// <summary>
        /// Blocks the calling thread until the fetch completes; any failure is rethrown unchanged
        /// and _windMatrix stays null, so the next read retries.
        /// </summary>
        public void TrySetWindMatrix()
        {
            try
            {
                Task.Run(async () =>
                {
                    _windMatrix = (await WindMatrix.GetAsync(this.DirectionCount)).WindData;
                }).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The base implementation of Get adds ToString() to all elements.
        /// However, Annual Wind Comfort will add Glazing Transparency
        /// and Envelope transparency in the future, necessitating the override.
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, dynamic> GetDisplayParameters()
        {
            // Only criteria, direction count and type are exposed for display; the wind data is
            // left out.
            return new Dictionary<string, dynamic>()
            {
                {nameof(Criteria), Criteria },
                {nameof(DirectionCount), DirectionCount},
                {nameof(Type), Type }
            };
        }
    }
}
