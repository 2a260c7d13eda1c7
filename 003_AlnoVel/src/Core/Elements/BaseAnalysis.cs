/*
 * Defines the shared model for site analyses. Each subclass supplies a type tag and its settings,
 * and the base class turns them into a request, sends it, and maps the response onto a result and
 * a status. ExecuteAsync drives the flow: it checks the session, then on each attempt PreExecution
 * builds and compresses a payload from the active project plus this analysis, the HTTP call is
 * made, and PostExecution stores the result. Status changes and run start or end are broadcast
 * through static events that every analysis shares. Equality ignores name and id and compares only
 * the type and settings.
 */
using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Services;
using AlnoVel.Core.Settings;
using JsonSubTypes;
using static JsonSubTypes.JsonSubtypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlnoVel.Core.Elements
{
    /// <summary>
    /// JsonSubtypes reads the discriminator to pick the concrete class when deserializing. Each tag
    /// below must match the Type value its subclass returns, e.g. "cold-stress" for ColdStress, or
    /// a stored analysis will not map back to its class.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "Type")]
    [KnownSubType(typeof(WindSpeed), "wind-speed")]
    [KnownSubType(typeof(WindComfort), "wind-comfort")]
    [KnownSubType(typeof(ThermalComfortIndex), "thermal-comfort-index")]
    [KnownSubType(typeof(HeatStress), "heat-stress")]
    [KnownSubType(typeof(ColdStress), "cold-stress")]
    [KnownSubType(typeof(ThermalComfort), "thermal-comfort")]
    [KnownSubType(typeof(PedestrianWindComfort), "pedestrian-wind-comfort")]
    [KnownSubType(typeof(ThermalComfortStatistics), "thermal-comfort-statistics")]
    [KnownSubType(typeof(DaylightAvailability), "daylight-availability")]
    [KnownSubType(typeof(DirectSunHours), "direct-sun-hours")]
    [KnownSubType(typeof(SolarRadiation), "solar-radiation")]
    [KnownSubType(typeof(SkyViewFactor), "sky-view-factors")]
    public abstract class BaseAnalysis : IEquatable<BaseAnalysis>
    {
        /// <summary>
        /// Holds eight of the twelve registered subtypes. HeatStress, ColdStress, WindComfort and
        /// ThermalComfort can be deserialized but are not in this list. It is an ImmutableArray, so
        /// callers can't alter this shared static list.
        /// </summary>
        public static readonly ImmutableArray<Type> SupportedAnalysisTypes =
        ImmutableArray.Create(
            typeof(PedestrianWindComfort),
            typeof(ThermalComfortIndex),
            typeof(ThermalComfortStatistics),
            typeof(WindSpeed),
            typeof(DaylightAvailability),
            typeof(SolarRadiation),
            typeof(SkyViewFactor),
            typeof(DirectSunHours)
        );

        /// <summary>
        /// Subclasses return a fixed tag here. Because it is serialized, it also takes part in
        /// equality, and PreExecution sends it a second time as analysis-type.
        /// </summary>
        [JsonProperty("type")]
        public abstract string Type { get; }

        /// <summary>
        /// Stringify leaves this out of equality, so renaming an analysis does not make it a
        /// different one.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; } = DefaultDisplayName;

        /// <summary>
        /// Not serialized. PreExecution only checks that it is set; the payload itself is read from
        /// the active client's project.
        /// </summary>
        [JsonIgnore]
        public Project Project { get; internal set; }

        /// <summary>
        /// Backing field that lets the setter below raise StatusChanged; it starts as Pending.
        /// </summary>
        private ExecutionStatus status = ExecutionStatus.Pending;

        [JsonIgnore]
        public ExecutionStatus Status
        {
            get => status;
            // Every assignment raises the static StatusChanged, even when the value has not
            // changed, so listeners should read Status rather than assume a transition happened.
            protected set
            {
                status = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stays Guid.Empty until assigned. It is excluded from equality and is the key
        /// RestoreResultsAsync uses to fetch stored results.
        /// </summary>
        [JsonProperty("analysis-id")]
        public Guid Id { get; set; }

        public const string DefaultDisplayName = "Untitled Analysis";

        /// <summary>
        /// ExecuteAsync compares the ID token's age with this value and refreshes a token that is
        /// older before a run starts.
        /// </summary>
        private const long TOKEN_REFRESH_THRESHOLD_SECONDS = 3000; // 50 minutes

        /// <summary>
        /// The analysis whose ExecuteAsync the current async flow runs, so that OnRequestExecuted
        /// tells its own request from those of other analyses on the shared HTTP service.
        /// </summary>
        static readonly System.Threading.AsyncLocal<BaseAnalysis> executingAnalysis = new System.Threading.AsyncLocal<BaseAnalysis>();

        /// <summary>
        /// Each subclass declares whether its results are numerical or categorical.
        /// </summary>
        [JsonIgnore]
        public abstract ResultType ResultType { get; }

        AnalysisResult result;

        [JsonIgnore]
        public AnalysisResult Result
        {
            get => result;
            // Derives Status from the new result, with staleness checked first. A result whose
            // LastRun is older than the active project's ValidityTimestamp becomes Pending even if
            // it has values. A fresh result with values becomes Latest, and one without values
            // becomes Cached. The value must not be null, because LastRun is read first.
            internal set
            {
                result = value;
                if (result.LastRun < BaseClient.ActiveClient.ActiveProject.ValidityTimestamp)
                {
                    Status = ExecutionStatus.Pending;
                    return;
                }
                if (Result.HasValues)
                {
                    Status = ExecutionStatus.Latest;
                    return;
                }
                Status = ExecutionStatus.Cached;
            }
        }

        /// <summary>
        /// False both when no result is set and when the result has no values.
        /// </summary>
        [JsonIgnore]
        public bool HasResults => Result?.HasValues == true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseAnalysis"/>.
        /// </summary>
        public BaseAnalysis()
        {
            DisplayName = DefaultDisplayName;
        }
        
        /// <summary>
        /// Produces the canonical text used for equality and hashing. It serializes this analysis,
        /// drops displayName and analysis-id, and sorts the top-level properties by name. Two
        /// instances with the same type and settings therefore give identical strings whatever
        /// their declaration order. Nested objects keep their own property order.
        /// </summary>
        string Stringify()
        {
            var json = JObject.FromObject(this);
            json.Remove("displayName");
            json.Remove("analysis-id");

            return new JObject(json.Properties().OrderBy(p => p.Name)).ToString(Formatting.None);
        }

        /// <summary>
        /// Builds an object holding the start and end month, day and hour of a time frame. For
        /// example, 1 June 08:00 to 31 August 18:00 gives start 6/1/8 and end 8/31/18.
        /// </summary>
        static JObject ToTimePeriod(TimeFrame tf) => new JObject
        {
            ["start_month"] = tf.StartTime.Month,
            ["start_day"] = tf.StartTime.Day,
            ["start_hour"] = tf.StartTime.Hour,
            ["end_month"] = tf.EndTime.Month,
            ["end_day"] = tf.EndTime.Day,
            ["end_hour"] = tf.EndTime.Hour
        };

        /// <summary>
        /// Keeps only the start and end month and drops the day; June to August gives [6, 8].
        /// </summary>
        static JArray ToMonthStamp(TimeFrame tf) => new JArray()
        {
            tf.StartTime.Month,
            tf.EndTime.Month
        };

        /// <summary>
        /// Keeps only the start and end hour; 08:00 to 18:00 gives [8, 18].
        /// </summary>
        static JArray ToHourStamp(TimeFrame tf) => new JArray()
        {
            tf.StartTime.Hour,
            tf.EndTime.Hour
        };

        /// <summary>
        /// Builds the request body for one attempt. It runs again on every retry, so the Executing
        /// status and the ExecutionStarting event repeat for each attempt. It returns the
        /// compressed Base64 payload that ExecuteAsync posts.
        /// </summary>
        private async Task<string> PreExecution()
        {
            // Thrown before any state changes. ExecuteAsync catches it like any other error and
            // keeps retrying until the attempts run out.
            if (Project == null)
            {
                throw new InvalidOperationException("Analysis cannot be run outside a project.");
            }
            Status = ExecutionStatus.Executing;
            ExecutionStarting?.Invoke(this, EventArgs.Empty);

            // These project-level fields come from the active client's project. Center is ordered
            // longitude first, latitude second.
            var extra = new Dictionary<string, object>
            {
                { "project-id", BaseClient.ActiveClient.ActiveProject.UUID },
                { "user-id", BaseClient.ActiveClient.ActiveProject.Id },
                { "account-id", BaseClient.ActiveClient.ActiveProject.AccountId },
                { "analysis-type", Type },
                { "box", BaseClient.ActiveClient.ActiveProject.Box },
                { "weather-file-id", BaseClient.ActiveClient.ActiveProject.Weather.Id },
                { "geometries", BaseClient.ActiveClient.ActiveProject.GeometryCollection },
                { "vegetation", VegetationService.Instance.CreatePayload(BaseClient.ActiveClient.ActiveProject.Vegetation) },
                { "longitude", BaseClient.ActiveClient.ActiveProject.Center[0] },
                { "latitude", BaseClient.ActiveClient.ActiveProject.Center[1] },
                { "site", BaseClient.ActiveClient.ActiveProject.Site.Coordinates }
            };
            // Ground materials are sent only when an id is set and the collection exists with at
            // least one element. A null collection makes the comparison false, so the key is left
            // out.
            if (BaseClient.ActiveClient.ActiveProject.GroundMaterialsId != Guid.Empty)
            {
                if (BaseClient.ActiveClient.ActiveProject.GroundMaterials?.Elements.Count > 0)
                {
                    var groundMaterials = GroundMaterialService.Instance.CreatePayloadUsingGeoJson(BaseClient.ActiveClient.ActiveProject.GroundMaterials);
                    extra.Add("ground-materials", groundMaterials);
                }
            }
            var body = JObject.FromObject(extra);

            // Appends this analysis's own serialized properties. JObject.Add throws when a key
            // already exists, so subclass property names must not reuse the project keys above.
            // The analysis's tag is under "type", which is distinct from analysis-type.
            foreach (var item in JObject.FromObject(this))
            {
                body.Add(item.Key, item.Value);
            }

            // Handle ThermalComfortIndex specific logic first
            if (this is ThermalComfortIndex tci)
            {
                JObject additionalParams = new JObject();
                // Fetches weather-derived inputs for the time frame. The async call runs on the
                // thread pool and this thread blocks until it returns, so the values are filled in
                // before the keys below read them.
                Task.Run(async () =>
                {
                    additionalParams = await Weather.GetAdditionalThermalComfortParametersAsync(tci.TimeFrame);
                }).GetAwaiter().GetResult();
                // TimeFrame must be set for this subtype, because the stamps read its start and
                // end.
                body["month-stamp"] = ToMonthStamp(tci.TimeFrame);
                body["hour-stamp"] = ToHourStamp(tci.TimeFrame);
                body["horizontal-infrared-radiation-intensity"] = additionalParams["horizontalInfraredRadiationIntensity"];
                body["diffuse-horizontal-radiation"] = additionalParams["diffuseHorizontalRadiation"];
                body["direct-normal-radiation"] = additionalParams["directNormalRadiation"];
                body["global-horizontal-radiation"] = additionalParams["globalHorizontalRadiation"];
                body["dry-bulb-temperature"] = additionalParams["dryBulbTemperature"];
                body["wind-speed"] = additionalParams["windSpeed"];
                body["relative-humidity"] = additionalParams["relativeHumidity"];
            }
            else if (this is ThermalComfortStatistics tcs)
            {
                JObject additionalParams = new JObject();
                Task.Run(async () =>
                {
                    additionalParams = await Weather.GetAdditionalThermalComfortParametersAsync(tcs.TimeFrame);
                }).GetAwaiter().GetResult();
                // Serializing and then trimming quotes yields the bare token. A value that
                // serializes as a quoted string, such as "abc", becomes abc; a numeric value keeps
                // its digits.
                body["subtype"] = JsonConvert.SerializeObject(tcs.SubType).Trim('"');
                body["month-stamp"] = ToMonthStamp(tcs.TimeFrame);
                body["hour-stamp"] = ToHourStamp(tcs.TimeFrame);
                body["horizontal-infrared-radiation-intensity"] = additionalParams["horizontalInfraredRadiationIntensity"];
                body["diffuse-horizontal-radiation"] = additionalParams["diffuseHorizontalRadiation"];
                body["direct-normal-radiation"] = additionalParams["directNormalRadiation"];
                body["global-horizontal-radiation"] = additionalParams["globalHorizontalRadiation"];
                body["dry-bulb-temperature"] = additionalParams["dryBulbTemperature"];
                body["wind-speed"] = additionalParams["windSpeed"];
                body["relative-humidity"] = additionalParams["relativeHumidity"];
            }
            else if (this is PedestrianWindComfort pws)
            {
                JObject additionalParams = new JObject();
                Task.Run(async () =>
                {
                    // Wind comfort needs only wind speed and direction, so just those two series
                    // are copied into the wind-data object.
                    additionalParams = await Weather.GetAdditionalWindComfortParameters(pws.TimeFrame);
                }).GetAwaiter().GetResult();

                JObject windData = new JObject
                {
                    ["windSpeed"] = additionalParams["windSpeed"],
                    ["windDirection"] = additionalParams["windDirection"]
                };

                // Uses the same quote trimming as subtype, so the criteria is sent as a bare
                // token.
                body["criteria-type"] = JsonConvert.SerializeObject(pws.Criteria).Trim('"');
                body["wind-data"] = windData;
            }
            else if (this is DaylightAvailability dla)
            {
                // Daylight and sun-hour runs send only the month and hour range and fetch no
                // weather data.
                body["month-stamp"] = ToMonthStamp(dla.TimeFrame);
                body["hour-stamp"] = ToHourStamp(dla.TimeFrame);
            }
            else if (this is DirectSunHours dsh)
            {
                body["month-stamp"] = ToMonthStamp(dsh.TimeFrame);
                body["hour-stamp"] = ToHourStamp(dsh.TimeFrame);
            }
            else if (this is SolarRadiation sr)
            {
                // Solar radiation reuses the thermal comfort weather fetch but sends only the four
                // radiation series.
                JObject additionalParams = new JObject();
                Task.Run(async () =>
                {
                    additionalParams = await Weather.GetAdditionalThermalComfortParametersAsync(sr.TimeFrame);
                }).GetAwaiter().GetResult();
                body["month-stamp"] = ToMonthStamp(sr.TimeFrame);
                body["hour-stamp"] = ToHourStamp(sr.TimeFrame);
                body["horizontal-infrared-radiation-intensity"] = additionalParams["horizontalInfraredRadiationIntensity"];
                body["diffuse-horizontal-radiation"] = additionalParams["diffuseHorizontalRadiation"];
                body["direct-normal-radiation"] = additionalParams["directNormalRadiation"];
                body["global-horizontal-radiation"] = additionalParams["globalHorizontalRadiation"];
            }
            // Compresses the whole body under the entry name payload and Base64-encodes it. The
            // resulting string is the text/plain body that ExecuteAsync posts.
            var data = await DataCompression.ZipAndEncodeToBase64Async(body.ToString(Formatting.None), "payload");
            // Removing the handler before adding it keeps exactly one subscription when
            // PreExecution runs again on a retry. Removing a handler that is not attached has no
            // effect.
            HttpService.Instance.ExecutionCompleted -= this.OnRequestExecuted;
            HttpService.Instance.ExecutionCompleted += this.OnRequestExecuted;
            return data;
        }

        /// <summary>
        /// Turns the raw response into a result through AnalysisResult.Create. Assigning Result
        /// then sets Status through its setter.
        /// </summary>
        private async Task PostExecution(string response)
        {
            Result = AnalysisResult.Create(this, response);
            await Task.Delay(5);
        }

        /// <summary>
        /// Runs the analysis with up to maxRetry attempts. With the default of 3: a 401 on attempt
        /// one refreshes the tokens, an error on attempt two is logged, and an error on attempt
        /// three sets Failed and throws with the collected log. A maxRetry of zero or less skips
        /// the loop and returns without sending anything. timeout is passed unchanged to
        /// SendRequestAsync.
        /// </summary>
        public async Task ExecuteAsync(int maxRetry = 3, int timeout = 200000)
        {
            var client = BaseClient.ActiveClient;
            // A missing client or session fails the run before any payload is built.
            if (client == null || !client.IsAuthenticated())
            {
                Status = ExecutionStatus.Failed;
                throw new Exception("Analysis execution failed.\n\nNot authenticated. Please log in and load a project first.");
            }

            // Proactively refresh the ID token if it's near expiry. This avoids
            // mid-request 401s on long-running analyses.
            if (client.GetIdTokenAgeSeconds() > TOKEN_REFRESH_THRESHOLD_SECONDS)
            {
                try
                {
                    await AlnoVel.Core.Infrastructure.TokensHandler.RefreshCookies(updateClient: true);
                }
                catch (Exception)
                {
                    // ignore – the session check below decides whether to proceed
                }
                // Refresh errors are swallowed, so this check alone decides whether a stale
                // session may still run.
                if (!client.IsAuthenticated())
                {
                    Status = ExecutionStatus.Failed;
                    throw new Exception("Analysis execution failed.\n\nSession expired. Please log in again to continue.");
                }
            }

            // Marks this async flow as the current run, so OnRequestExecuted reacts only to this
            // analysis's request.
            executingAnalysis.Value = this;
            int retry = 0;
            var errorLog = new System.Text.StringBuilder();
            bool authRefreshed = false;
            // retry is incremented during the check. Inside the loop body it is therefore the
            // 1-based attempt number, and retry < maxRetry means another attempt remains.
            while (retry++ < maxRetry)
            {
                try
                {
                    var body = await PreExecution();
                    // An empty payload ends the run without sending anything; Status stays at the
                    // Executing value that PreExecution set.
                    if (string.IsNullOrEmpty(body))
                    {
                        return;
                    }
                    // The response callback stores the result. The status from the HTTP outcome
                    // arrives separately through OnRequestExecuted.
                    await CommandHandler.ExecuteVerboseAsync(
                        async () => await HttpService.Instance.SendRequestAsync(
                            HttpMethod.Post,
                            EndpointMap.Analysis(),
                            body,
                            client.Cookies,
                            client.GetHeaders(),
                            "text/plain",
                            timeout
                        ),
                        async (response) =>
                        {
                            await PostExecution(response);
                        }
                    );
                    // Success ends the loop; only an exception leads to another attempt.
                    return;
                }
                catch (Exception ex)
                {
                    // A 401 is detected from the exception message text. It triggers one token
                    // refresh and consumes one attempt. A 401 on the last attempt leaves no retry,
                    // so it fails like any other error.
                    if (!authRefreshed && retry < maxRetry && ex is HttpRequestException && ex.Message.Contains("status code 401"))
                    {
                        // Refresh the tokens once and retry
                        authRefreshed = true;
                        try
                        {
                            await AlnoVel.Core.Infrastructure.TokensHandler.RefreshCookies(updateClient: true);
                        }
                        catch (Exception)
                        {
                            // ignore, the retry may still work if token not expired yet in this request
                        }
                        // Each attempt is logged so the final exception text shows what happened
                        // on every try.
                        errorLog.AppendLine($"Received 401; refreshed tokens and retrying ({retry})...");
                    }
                    else if (retry < maxRetry)
                    {
                        errorLog.AppendLine($"Error: {ex.Message}. Retrying ({retry})...");
                    }
                    else
                    {
                        // Reached only on the last attempt. The thrown exception carries the whole
                        // log, not just the last error.
                        errorLog.AppendLine($"Error: {ex.Message}. Max retries reached. Failing...");
                        Status = ExecutionStatus.Failed;
                        throw new Exception($"Analysis execution failed.\n\nLogs:\n{errorLog}");
                    }
                }
            }
        }

        /// <summary>
        /// Fetches a stored result for this analysis by project UUID and Id, passing a fixed
        /// timeout of 10000 to SendRequestAsync. The response goes through PostExecution, so the
        /// Result setter decides the final Status. No HttpService subscription is made here.
        /// </summary>
        public async Task RestoreResultsAsync()
        {
            Status = ExecutionStatus.Restoring;
            var client = BaseClient.ActiveClient;
            await CommandHandler.ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(
                    HttpMethod.Get,
                    EndpointMap.Analysis(client.ActiveProject.UUID, Id),
                    null,
                    client.Cookies,
                    client.GetHeaders(),
                    "application/json",
                    10000
                ),
                async (response) =>
                {
                    await PostExecution(response);
                }
            );
        }

        /// <summary>
        /// Maps the HTTP outcome onto Status, then unsubscribes so that one request notifies this
        /// analysis only once. Requests that this analysis's own run did not send are ignored.
        /// </summary>
        private void OnRequestExecuted(object sender, EventArgs args)
        {
            if (!ReferenceEquals(executingAnalysis.Value, this))
                return;
            // If the sender is not a response, Status is left unchanged, but the handler still
            // detaches and raises ExecutionCompleted.
            if (sender is HttpResponseMessage response)
            {
                // Only 200 counts as success; any other code, including other 2xx codes, sets
                // Failed.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Status = ExecutionStatus.Latest;
                }
                else
                {
                    Status = ExecutionStatus.Failed;
                }
            }
            HttpService.Instance.ExecutionCompleted -= this.OnRequestExecuted;
            ExecutionCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets Cancelled and detaches from HttpService, so a response that arrives later no longer
        /// updates Status through OnRequestExecuted. Listeners still receive ExecutionCompleted.
        /// </summary>
        public void CancelExecution()
        {
            Status = ExecutionStatus.Cancelled;
            HttpService.Instance.ExecutionCompleted -= this.OnRequestExecuted;
            ExecutionCompleted?.Invoke(this, EventArgs.Empty);
        }

        public delegate void AnalysisSelectedEventHandler(object sender, EventArgs args);
        public delegate void StatusChangedEventHandler(object sender, EventArgs args);
        public delegate void ExecutionStartingEventHandler(object sender, EventArgs args);
        public delegate void ExecutionCompletedEventHandler(object sender, EventArgs args);

        /// <summary>
        /// These events are static: every analysis raises the same events, and subscribers tell
        /// analyses apart by the sender.
        /// </summary>
        public static event StatusChangedEventHandler StatusChanged;
        public static event AnalysisSelectedEventHandler AnalysisSelected;
        public static event ExecutionStartingEventHandler ExecutionStarting;
        public static event ExecutionCompletedEventHandler ExecutionCompleted;

        /// <summary>
        /// Only raises AnalysisSelected with this analysis as the sender; no selection state is
        /// kept.
        /// </summary>
        public void Select()
        {
            AnalysisSelected?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return $"{Status} {GetType().Name} Analysis<{DisplayName}>";
        }

        /// <summary>
        /// Two analyses are equal when their canonical strings match, that is, the same type tag
        /// and settings, with display name and id ignored.
        /// </summary>
        public bool Equals(BaseAnalysis other)
        {
            return this.Stringify() == other.Stringify();
        }

        public override bool Equals(object obj)
        {
            if (obj is BaseAnalysis analysis)
            {
                return Equals(analysis);
            }

            // Any object that is not an analysis falls back to object equality, which is reference
            // identity and so false for any other type.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same canonical string that Equals compares, so equal analyses hash alike.
            // Editing settings changes the hash, so an analysis should not be changed while it is
            // a dictionary key or a set member.
            return this.Stringify().GetHashCode();
        }

        public abstract Dictionary<string, object> GetDisplayParameters();

        /// <summary>
        /// Static lookup that deserializes the stored response directly into AnalysisResult. Unlike
        /// RestoreResultsAsync, it assigns the result to no analysis and changes no Status.
        /// </summary>
        public static async Task<AnalysisResult> LoadAnalysisResult(Guid analysisId)
        {
            var client = BaseClient.ActiveClient;
            return await CommandHandler.ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(
                    HttpMethod.Get,
                    EndpointMap.Analysis(client.ActiveProject.UUID, analysisId),
                    null,
                    client.Cookies,
                    client.GetHeaders(),
                    "application/json",
                    10000
                ),
                (responseBody) => JsonConvert.DeserializeObject<AnalysisResult>(responseBody)
            );
        }


        /// <summary>
        /// The null cases are settled first, so Equals is only called on a non-null instance; two
        /// nulls are equal.
        /// </summary>
        public static bool operator ==(BaseAnalysis a, BaseAnalysis b)
        {
            if (a is null && b is null)
                return true;
            if (a is null || b is null)
                return false;
            return a.Equals(b);
        }
        /// <summary>
        /// Mirrors == with each outcome negated.
        /// </summary>
        public static bool operator !=(BaseAnalysis a, BaseAnalysis b)
        {
            if (a is null && b is null)
                return false;
            if (a is null || b is null)
                return true;
            return !a.Equals(b);
        }
    }
}
