/*
 * Tests that project documents and the time, wind comfort and visual settings types behave as
 * expected. It loads an example project from JSON and checks that analyses come back as their
 * subtypes. It also checks that season and month time frames map to months and hours and can be
 * turned back into their filters, that a southern season survives a JSON round trip, that wind
 * comfort criteria serialize to their map keys, and that a visual override only replaces the
 * values it sets.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Settings;
using AlnoVel.Core.Visualization;
using Newtonsoft.Json;
using Xunit;

namespace AlnoVel.Tests.Core
{
    public class ProjectDocumentTests
    {
        /// <summary>
        /// Example files are read from an "examples" folder beside the test assembly, so they must
        /// be copied to the build output.
        /// </summary>
        internal static string Example(string name) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "examples", name));

        [Fact]
        public void ProjectDocumentReadsAnalysesAsTheirSubtypes()
        {
            // The custom serializer settings are what bring back the concrete analysis types.
            // Without them the types asserted below would not appear.
            var project = JsonConvert.DeserializeObject<Project>(Example("project.json"), Project.CreateSerializerSettings());

            Assert.Equal(8, project.AnalysisCollection.Count);
            var types = project.AnalysisCollection.Values.Select(a => a.GetType()).ToList();
            Assert.Contains(typeof(WindSpeed), types);
            Assert.Contains(typeof(PedestrianWindComfort), types);
            Assert.Contains(typeof(SkyViewFactor), types);
            Assert.Contains(typeof(ThermalComfortIndex), types);
            Assert.Equal("wx-vienna-0001", project.Weather.Id);
            Assert.Equal(HemisphereFilter.North, project.Hemisphere);
        }

        [Fact]
        public void TimeFramesFollowTheMappings()
        {
            // A northern winter runs from December to March, and the morning block covers hours 6
            // to 10. Both filters can be read back from the frame.
            var winter = TimeFrame.BySeason(HemisphereFilter.North, SeasonFilter.Winter, HourBlockFilter.Morning);
            Assert.Equal(12, winter.StartTime.Month);
            Assert.Equal(3, winter.EndTime.Month);
            Assert.Equal(6, winter.StartTime.Hour);
            Assert.Equal(10, winter.EndTime.Hour);
            Assert.Equal(SeasonFilter.Winter, winter.ExtractSeasonFilter());
            Assert.Equal(HourBlockFilter.Morning, winter.ExtractHourBlockFilter());

            // The southern winter is the northern summer.
            var southernWinter = TimeFrame.BySeason(HemisphereFilter.South, SeasonFilter.Winter, HourBlockFilter.AllHours);
            // A southern winter starts in June, yet it is still read back as Winter.
            Assert.Equal(6, southernWinter.StartTime.Month);
            Assert.Equal(SeasonFilter.Winter, southernWinter.ExtractSeasonFilter());

            var may = TimeFrame.ByMonth(MonthFilter.May, HourBlockFilter.Evening);
            Assert.Equal(MonthFilter.May, may.ExtractMonthFilter());
            // The evening block ends at hour 22.
            Assert.Equal(22, may.EndTime.Hour);
        }

        [Fact]
        public void SouthernSeasonIsKeptThroughJson()
        {
            var summer = TimeFrame.BySeason(HemisphereFilter.South, SeasonFilter.Summer, HourBlockFilter.Noon);

            // The round trip keeps what is needed to read the frame back as a southern Summer.
            var loaded = JsonConvert.DeserializeObject<TimeFrame>(JsonConvert.SerializeObject(summer));

            Assert.Equal(SeasonFilter.Summer, loaded.ExtractSeasonFilter());
        }

        [Fact]
        public void WindComfortCriteriaAreLookedUpByTheirWireNames()
        {
            // Each map key must equal the JSON string that its criterion serializes to, so the
            // keys are the names used in JSON.
            foreach (var pair in Mappings.WindComfortCriteriaMap)
                Assert.Equal("\"" + pair.Key + "\"", JsonConvert.SerializeObject(pair.Value));
        }

        [Fact]
        public void OverrideWithoutColoursKeepsTheColours()
        {
            var settings = new BaseVisualConfiguration { Steps = new[] { "0", "1" }, Colors = new[] { Color.Red } };

            // The override sets only Steps, and Colors is left null. Update replaces the steps and
            // keeps the existing single red colour.
            settings.Update(new BaseVisualConfiguration { Steps = new[] { "26", "46" } });

            Assert.Equal(new[] { "26", "46" }, settings.Steps);
            Assert.Equal(Color.Red.ToArgb(), Assert.Single(settings.Colors).ToArgb());
        }
    }
}
