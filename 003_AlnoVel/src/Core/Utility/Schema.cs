/*
 * Gives each JSON schema kind (user, project, weather location and several analysis results) a
 * fixed address and a getter. Each getter fetches the text through GetWebResourceAsync, blocks
 * until that completes, and parses the text with JSchema.Parse. The getters share nothing but that
 * pattern and can be called in any order. GetWebResourceAsync throws NotSupportedException
 * whatever its arguments, so every getter propagates that exception rather than returning a
 * schema.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System.Net.Http.Headers;
using System.Net.Http;

namespace AlnoVel.Core.Utility
{
    internal static class Schema
    {
        /// <summary>
        /// The address fields are private static but not readonly. Each getter reads its own field
        /// at call time.
        /// </summary>
        private static string userSchemaURL = "https://schemas.example/wiki/main/schema/schema-user.json";
        private static string projectSchemaURL = "https://schemas.example/wiki/update-schema/schema/schema-project.json";
        private static string weatherLocationSchemaURL = "https://schemas.example/wiki/main/schema/schema-weatherLocation.json";
        private static string analysisResultSchemaURL = "https://schemas.example/wiki/INF-351-Data-standardization/schema/analysis/schema-analysis_result.json";
        private static string outdoorThermalComfortSchemaURL = "https://schemas.example/wiki/main/schema/analysis/schema-outdoor_thermal_comfort.json";
        private static string solarRadiationSchemaURL = "https://schemas.example/wiki/main/schema/analysis/schema-solar_radiation-analysis.json";
        private static string sunlightHoursSchemaURL = "https://schemas.example/wiki/main/schema/analysis/schema-sunlight_hours.json";
        private static string windSpeedSchemaURL = "https://schemas.example/wiki/main/schema/analysis/schema-windSpeed.json";
        private static string windComfortSchemaURL = "https://schemas.example/wiki/main/schema/analysis/schema-wind_comfort.json";

        public static async Task<string> GetWebResourceAsync(string url, string environmentVariableName = "MELREZA_GITHUB_TOKEN")
        {
            throw new NotSupportedException("Access denied.");
        }

        public static JSchema GetUserSchema()
        {
            // GetAwaiter().GetResult() blocks the calling thread and rethrows the task's exception
            // itself, not wrapped in an AggregateException. Callers of every getter therefore see
            // NotSupportedException directly.
            var task = GetWebResourceAsync(Schema.userSchemaURL);
            var json = task.GetAwaiter().GetResult();
            // Parsing throws on text that is not valid schema JSON, so a getter returns only a
            // fully parsed schema.
            return JSchema.Parse(json);
        }

        public static JSchema GetProjectSchema()
        {
            var task = GetWebResourceAsync(Schema.projectSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetWeatherLocationSchema()
        {
            var task = GetWebResourceAsync(Schema.weatherLocationSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetAnalysisResultSchema()
        {
            var task = GetWebResourceAsync(Schema.analysisResultSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetOutdoorThermalComfortSchema()
        {
            var task = GetWebResourceAsync(Schema.outdoorThermalComfortSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetSolarRadiationSchema()
        {
            var task = GetWebResourceAsync(Schema.solarRadiationSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetSunlightHoursSchema()
        {
            var task = GetWebResourceAsync(Schema.sunlightHoursSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetWindComfortSchema()
        {
            var task = GetWebResourceAsync(Schema.windComfortSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }

        public static JSchema GetWindSpeedSchema()
        {
            var task = GetWebResourceAsync(Schema.windSpeedSchemaURL);
            var json = task.GetAwaiter().GetResult();
            return JSchema.Parse(json);
        }
    }
}
