/*
 * Holds up to 20 analyses, each under a freshly generated Guid, and counts how many of each type
 * are held, keyed by the type's full name. ILimited types may appear at most once, while
 * IUnlimited types are limited only by the overall cap. Removing an item lowers its type's count,
 * so a limited type can then be added again. Both dictionaries are serialized, so the counts
 * survive a JSON round trip with the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
namespace AlnoVel.Core.Analysis
{
    internal class AnalysisCollection
    {
        [JsonConstructor]
        public AnalysisCollection()
        {
            this.collection = new Dictionary<Guid, BaseAnalysis>();
            this.typeFrequency = new Dictionary<string, Int32>();
            // Add reads typeFrequency by the runtime type's full name without checking that the
            // key exists, so the type being added must be one of these seeded names.
            this.typeFrequency[typeof(ThermalComfortSettings).FullName] = 0;
            this.typeFrequency[typeof(SolarRadiation).FullName] = 0;
            this.typeFrequency[typeof(SunlightHoursSettings).FullName] = 0;
            this.typeFrequency[typeof(WindComfortSettings).FullName] = 0;
            this.typeFrequency[typeof(WindSpeedSettings).FullName] = 0;
            this.typeFrequency[typeof(BaseAnalysis).FullName] = 0;
        }
        [JsonIgnore]
        public int Count => collection.Count;
        [JsonIgnore]
        public IEnumerable<BaseAnalysis> Values => collection.Values;
        [JsonProperty]
        internal Dictionary<Guid, BaseAnalysis> collection { get; set; }
        [JsonProperty]
        internal Dictionary<string, Int32> typeFrequency { get; set; }

        [JsonIgnore]
        public int MaxSize => 20;
        internal bool CanAddItem => Count < MaxSize;
        public bool Add(ILimited analysis)
        {
            // Both the cap and the type count must allow it; after one ThermalComfortSettings is
            // added its count is 1, so a second Add returns false and changes nothing.
            if (CanAddItem && typeFrequency[analysis.GetType().FullName ] < 1)
            {

                this.collection.Add(Guid.NewGuid(), analysis as BaseAnalysis);
                typeFrequency[analysis.GetType().FullName]++;
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool Add(IUnlimited analysis)
        {
            if (CanAddItem)
            {

                this.collection.Add(Guid.NewGuid(), analysis as BaseAnalysis);
                typeFrequency[analysis.GetType().FullName]++;
                return true;
            }
            else
            {
                return false;
            }
        }
        public void Remove(int index)
        {
            // The index is a position in the current key enumeration, not a Guid, and must lie
            // between 0 and Count - 1.
            var key = this.collection.Keys.ToList()[index];
            var analysis = this.collection[key];
            typeFrequency[analysis.GetType().FullName]--;
            this.collection.Remove(key);

        }

    }
}
