/*
 * Unit tests of the client core against a local HttpListener that answers every request through
 * the replaceable Reply function. Each test gets a new temporary config folder and environment
 * variables pointing the client at the listener. Dispose stops the listener, clears the active
 * client, deletes the folder and restores the variables. SignedIn, ActiveProject and Analysis
 * build a signed-in client holding the example project and a wind speed analysis, and Grid builds
 * a service answer holding a compressed result grid. The later tests cover helpers: deep clone,
 * interpolation, ranges, result bitmaps and plant asset saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AlnoVel.Core;
using AlnoVel.Core.Elements;
using AlnoVel.Core.Extensions;
using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Services;
using AlnoVel.Core.Settings;
using AlnoVel.Core.Utility;
using AlnoVel.Core.Visualization;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlnoVel.Tests.Core
{
    /// <summary>
    /// The client, its session, analyses and services against a small local service that answers
    /// each request through Reply; the session folder is a new one for each test.
    /// </summary>
    public class ClientTests : IDisposable
    {
        class TestClient : BaseClient
        {
            /// <summary>
            /// Each new TestClient becomes the active client, so the one built last is the one that
            /// code using ActiveClient sees.
            /// </summary>
            public TestClient() => ActiveClient = this;
            public override string Version => "1.0.0";
            public override string Name => "Tests";
            public override string ContextHelpUrl => string.Empty;
            public override void OnAnalysisExecutionStarted(object sender, EventArgs args) { }
            public override void OnAnalysisExecutionCompleted(object sender, EventArgs args) { }
            public override void NotifyUserAboutVersionUpdate(string message) { }
        }

        static readonly string[] Variables = { "XDG_CONFIG_HOME", "ALNOVEL_BASE_URI", "ALNOVEL_ANALYSIS_URI", "PATH" };
        /// <summary>
        /// The values of these variables before the test, restored in Dispose; a null value removes
        /// the variable again.
        /// </summary>
        readonly Dictionary<string, string> saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        readonly HttpListener service = new HttpListener();
        /// <summary>
        /// Unique per test instance, so sessions and assets never carry over between tests.
        /// </summary>
        readonly string config = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alnovel-" + Guid.NewGuid())).FullName;
        readonly string uri = $"http://127.0.0.1:{Canvas.ServiceFixture.FreePort()}";
        /// <summary>
        /// Reply is read anew for every request, so a test can replace it before acting and the
        /// listener uses the new one.
        /// </summary>
        Func<HttpListenerRequest, string, Task<(int, string)>> Reply = (request, body) => Task.FromResult((200, "{}"));

        public ClientTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("ALNOVEL_BASE_URI", uri);
            Environment.SetEnvironmentVariable("ALNOVEL_ANALYSIS_URI", uri + "/run-analysis");
            service.Prefixes.Add(uri + "/");
            service.Start();
            // An accept loop on a background task. Each request is answered on its own task, so a
            // reply that waits does not hold up the next request.
            Task.Run(async () =>
            {
                while (service.IsListening)
                {
                    var context = await service.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        var (status, answer) = await Reply(context.Request, new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = status;
                        // For a 302, the answer becomes the redirect target, as the sign-in test
                        // uses.
                        if (status == 302)
                            context.Response.RedirectLocation = answer;
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    });
                }
            });
        }

        public void Dispose()
        {
            service.Close();
            BaseClient.ActiveClient = null;
            Directory.Delete(config, true);
            foreach (var pair in saved)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        }

        /// <summary>A signed-in client whose id token is a JWT with base64url segments, as issued.</summary>
        static TestClient SignedIn()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The name's characters are chosen so that plain Base64 of the payload contains '+' or
            // '/', which the assert checks, so the token truly differs from its base64url form.
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{{\"iat\":{now},\"exp\":{now + 3600},\"name\":\"??????~~~~~~\"}}"));
            Assert.True(payload.Contains('/') || payload.Contains('+'));
            // Converts to base64url by trimming the padding and turning '+' into '-' and '/' into
            // '_'; the token is valid for an hour from now.
            var token = "eyJhbGciOiJIUzI1NiJ9." + payload.TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".c2ln";
            return new TestClient { Cookies = new[] { new Cookie("idToken", token), new Cookie("refreshToken", "r") } };
        }

        /// <summary>A signed-in client with the example project active, its settings and registry.</summary>
        static Project ActiveProject(TestClient client)
        {
            var project = JsonConvert.DeserializeObject<Project>(ProjectDocumentTests.Example("project.json"), Project.CreateSerializerSettings());
            // ActiveProject is set by reflection on BaseClient's property.
            typeof(BaseClient).GetProperty(nameof(BaseClient.ActiveProject)).SetValue(client, project);
            client.VisualizationSettings = JsonConvert.DeserializeObject<VisualizationSettings>(ProjectDocumentTests.Example("inference_models_registry.json"));
            client.VegetationRegistry = JsonConvert.DeserializeObject<VegetationRegistry>(ProjectDocumentTests.Example("vegetation_registry.json"));
            return project;
        }

        static WindSpeed Analysis(Project project) => new WindSpeed { Id = Guid.NewGuid(), Project = project };

        /// <summary>
        /// Builds a run answer with lastRun set to now and result holding the rows JSON, zipped and
        /// Base64-encoded; .Result waits for the compression.
        /// </summary>
        static string Grid(string rows) => new JObject { ["lastRun"] = DateTime.UtcNow, ["result"] = DataCompression.ZipAndEncodeToBase64Async(rows).Result }.ToString();

        [Fact]
        public void StoredSessionWithBase64UrlTokenIsRestored()
        {
            SignedIn();
            // Only a settings file is written here; the new client must restore the session from
            // what the config folder holds.
            File.WriteAllText(Path.Combine(config, "AlnoVel", "settings.json"), "{\"settings\":{}}");

            Assert.True(new TestClient().CanRestoreSession());
        }

        [Fact]
        public void SignInCallbackWithoutTokensFailsTheLogin()
        {
            // The sign-in page sends the browser back with a code but no cookies or vector.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Canvas.ServiceFixture.Root, "stubs") + ":" + saved["PATH"]);
            // /login answers with a 302 to the redirectUrl it was given, adding only a code; every
            // other path gets an empty JSON object.
            Reply = (request, body) => Task.FromResult(request.Url.AbsolutePath == "/login" ? (302, request.QueryString["redirectUrl"] + "?code=abc") : (200, "{}"));
            var client = new TestClient();

            // One attempt with a 20-second timeout, on a newly free port for the callback
            // listener.
            Assert.False(Authentication.AuthenticateAsync(client, $"http://localhost:{Canvas.ServiceFixture.FreePort()}/", maxRetry: 1, timeout: 20000).Result);
            Assert.False(client.IsAuthenticated());
        }

        [Fact]
        public void SignInWithTheListenerPortTakenReturnsFalse()
        {
            // Port 0 lets the system pick a free port, and the listener holds it until finally, so
            // sign-in cannot listen on it.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                var port = ((IPEndPoint)taken.LocalEndpoint).Port;
                Assert.False(Authentication.AuthenticateAsync(new TestClient(), $"http://localhost:{port}/", maxRetry: 1, timeout: 5000).Result);
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void SnapshotNameWithQuotesAndLineBreaksIsSentAsItIs()
        {
            var project = ActiveProject(SignedIn());
            // With no analyses, nothing can be pending when the snapshot is created.
            project.AnalysisCollection.Clear();
            string sent = null;
            // Keeps the raw request body and answers with a snapshot id.
            Reply = (request, body) => { sent = body; return Task.FromResult((200, "snapshot-1")); };

            project.CreateSnapshotAsync("Plan \"B\"\nfinal", "after wind study").Wait();

            // Parsing the body back as JSON must give the name unchanged, quotes and line break
            // included.
            Assert.Equal("Plan \"B\"\nfinal", (string)JObject.Parse(sent)["name"]);
        }

        [Fact]
        public void UnauthorizedOnTheLastAttemptFailsTheRun()
        {
            var analysis = Analysis(ActiveProject(SignedIn()));
            // Every request is refused; with maxRetry 1, the first refusal is also the last.
            Reply = (request, body) => Task.FromResult((401, "Unauthorized"));

            Assert.ThrowsAny<Exception>(() => analysis.ExecuteAsync(maxRetry: 1).GetAwaiter().GetResult());
            Assert.Equal(ExecutionStatus.Failed, analysis.Status);
        }

        [Fact]
        public void AnalysisIsNotCompletedByAnotherAnalysisRequest()
        {
            var project = ActiveProject(SignedIn());
            var (first, second) = (Analysis(project), Analysis(project));
            // secondArrived signals that the second request reached the listener, and secondAnswer
            // holds its reply until released.
            var secondArrived = new TaskCompletionSource<bool>();
            var secondAnswer = new TaskCompletionSource<bool>();
            Reply = async (request, body) =>
            {
                // The body is decompressed and parsed to read analysis-id, and only the second
                // analysis's request is held.
                if ((Guid)JObject.Parse(await DataCompression.UnzipAndDecodeFromBase64(body))["analysis-id"] == second.Id)
                {
                    secondArrived.SetResult(true);
                    await secondAnswer.Task;
                }
                return (200, Grid("[[1,2],[3,4]]"));
            };

            // The second run starts first and waits on its reply. The 10-second Wait lets its
            // request arrive before the first run starts.
            var secondRun = Task.Run(() => second.ExecuteAsync(maxRetry: 1));
            secondArrived.Task.Wait(10000);
            Task.Run(() => first.ExecuteAsync(maxRetry: 1)).Wait();

            // The first answer completed only the first analysis, while the second still waits.
            Assert.Equal(ExecutionStatus.Latest, first.Status);
            Assert.Equal(ExecutionStatus.Executing, second.Status);
            // Releasing the held reply lets the second run finish.
            secondAnswer.SetResult(true);
            secondRun.Wait();
            Assert.Equal(ExecutionStatus.Latest, second.Status);
        }

        [Fact]
        public void ResultBitmapHasTheGridsSize()
        {
            var analysis = Analysis(ActiveProject(SignedIn()));

            // Two rows of three values: the image is three wide and two high, row 0 at the bottom.
            var result = AnalysisResult.Create(analysis, Grid("[[1,2,3],[4,5,6]]"));

            // ColorMatrix is indexed [row, column]: row 0, column 0 is at pixel (0, 1), the
            // bottom, and row 1, column 2 is at pixel (2, 0).
            Assert.Equal(new System.Drawing.Size(3, 2), result.ResultBitmap.Size);
            Assert.Equal(result.ColorMatrix[0, 0].ToArgb(), result.ResultBitmap.GetPixel(0, 1).ToArgb());
            Assert.Equal(result.ColorMatrix[1, 2].ToArgb(), result.ResultBitmap.GetPixel(2, 0).ToArgb());
        }

        [Fact]
        public void ResultNotRunYetGetsThePlaceholderImage()
        {
            var analysis = Analysis(ActiveProject(SignedIn()));

            // An empty result string gives a result with no values and a 512-pixel-wide
            // placeholder image.
            var result = AnalysisResult.Create(analysis, "{\"result\":\"\"}");

            Assert.False(result.HasValues);
            Assert.Equal(512, result.ResultBitmap.Width);
        }

        [Fact]
        public void PlantAssetsFailedOnceAreWrittenOnTheNextSave()
        {
            var registry = JsonConvert.DeserializeObject<VegetationRegistry>(ProjectDocumentTests.Example("vegetation_registry.json"));
            // The first plant's asset file path under the config folder, named after its display
            // name.
            var asset = Path.Combine(config, "AlnoVel", "assets", "plants", registry.Plants.Values.First().DisplayName + ".bim");
            // A folder in the asset's place makes writing it fail.
            Directory.CreateDirectory(asset);
            Assert.ThrowsAny<Exception>(() => FileService.Instance.SaveToDisk(registry));
            // Removing the folder lets the next save write the file.
            Directory.Delete(asset);

            // The second save writes the asset that failed before.
            FileService.Instance.SaveToDisk(registry);

            Assert.True(File.Exists(asset));
        }

        [Fact]
        public void DeepCloneCopiesArraysAndKeepsCollectionTypes()
        {
            var original = new Dictionary<string, object> { { "grid", new[] { new[] { 1, 2 } } }, { "set", new HashSet<int> { 3 } } };

            // Changing a value in the clone's nested array must leave the original's array
            // untouched.
            var clone = original.DeepClone();
            ((int[][])clone["grid"])[0][0] = 9;

            Assert.Equal(1, ((int[][])original["grid"])[0][0]);
            // The HashSet stays a HashSet and keeps its element.
            Assert.Equal(new[] { 3 }, (HashSet<int>)clone["set"]);
        }

        [Fact]
        public void InterpolatorKeepsEachWeightWithItsValue()
        {
            // Giving the same two points in the other order must not change the interpolated value
            // at 3.
            Assert.Equal(new LinearInterpolator(2, 5, 1, 3).Interpolate(3), new LinearInterpolator(5, 2, 3, 1).Interpolate(3));
        }

        [Fact]
        public void RangeHoldsItsMaximumOnlyWhenInclusive()
        {
            // A range excludes its maximum by default; the third argument makes it inclusive.
            Assert.False(new Range(0, 10).Contains(10));
            Assert.True(new Range(0, 10, true).Contains(10));
            // An inclusive range still stops at the maximum.
            Assert.False(new Range(0, 10, true).Contains(10.5));
        }
    }
}
