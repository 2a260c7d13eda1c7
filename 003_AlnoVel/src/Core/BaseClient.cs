using AlnoVel.Core.Elements;
using AlnoVel.Core.Extensions;
using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Services;
using AlnoVel.Core.Settings;
using AlnoVel.Core.Visualization;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlnoVel.Core;

/// <summary>
/// Base for host-specific clients. It owns the session tokens, the active user and project, and the
/// cached settings, and Initialize sets the instance as the process-wide ActiveClient.
/// </summary>
public abstract class BaseClient
{
    public Action<BaseClient, User> UserSessionReady;
    public Action<Project> ProjectLoaded;

    /// <summary>
    /// Gets the connector version element.
    /// </summary>
    public abstract string Version { get; }

    /// <summary>
    /// Defines the usage of this client instance.
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Url to get additional information about the connector and alnovel usage.
    /// </summary>
    public abstract string ContextHelpUrl { get; }

    /// <summary>
    /// Hosting application client.
    /// </summary>
    public static BaseClient ActiveClient { get; set; } = null;

    /// <summary>
    /// The current user for the selected active client.
    /// </summary>
    public User ActiveUser { get; set; } = null;

    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public Project ActiveProject { get; private set; } = null;
    public DateTime RemindAfter
    {
        get { return _remindAfter; }
        set { _remindAfter = value; }
    }

    /// <summary>
    /// Setting cookies also persists them to the token file and derives the tokens from cookie
    /// names. A null array throws, so pass an empty array to clear.
    /// </summary>
    public Cookie[] Cookies
    {
        get { return _tokens; }
        set
        {
            _tokens = value;
            TokensHandler.WriteTokensToFile(value);
            foreach (var cookie in value)
            {
                if (cookie.Name.EndsWith("refreshToken"))
                    RefreshToken = cookie.Value.Split(';')[0];

                if (cookie.Name.EndsWith("idToken"))
                    AccessToken = cookie.Value.Split(';')[0];
            }
        }
    }

    /// <summary>
    /// Client visualization settings. Can be customized by each user and project.
    /// </summary>
    public VisualizationSettings VisualizationSettings { get; set; }
    public VegetationRegistry VegetationRegistry { get; set; }
    public GroundMaterialRegistry GroundMaterialRegistry { get; set; }

    protected Cookie[] _tokens = Array.Empty<Cookie>();
    protected DateTime _updateSupressionExpity = DateTime.MinValue;

    /// <summary>
    /// Starts five minutes in the past, so a reminder is already due on a new instance.
    /// </summary>
    protected DateTime _remindAfter = DateTime.Now.AddMinutes(-5);

    #region Connection validation

    /// <summary>
    /// A new dictionary on each call, so the Authorization header always carries the current
    /// AccessToken.
    /// </summary>
    internal Dictionary<string, string> GetHeaders() =>
        new()
        {
            { "x-infrared-application", Name },
            { "x-infrared-client", Name },
            { "x-plugin-version", Version },
            { "Authorization", $"Bearer {AccessToken}" },
        };

    /// <summary>
    /// Event that triggers after an HTTP request has been completed.
    /// </summary>
    public virtual void OnHttpRequestExecutionCompleted(object sender, EventArgs args)
    {
        if (sender is not HttpResponseMessage response)
            return;

        // Notify about upcomming versions
        if (response.TryGetHeader("warning", out var warningValues))
        {
            foreach (var warning in warningValues)
                NotifyUserAboutVersionUpdate(warning);
        }

        // Detect token change
        if (response.TryGetHeader("x-infrared-auth-updated", out _) &&
            response.TryGetHeader("Set-Cookie", out var refreshedTokens))
        {
            // Each Set-Cookie header becomes one cookie split on '=', so a value that contains '='
            // keeps only the part before that second '='.
            var tokenCount = refreshedTokens.Count();
            Cookie[] tokens = new Cookie[tokenCount];
            for (int i = 0; i < tokenCount; i++)
            {
                var splitInfo = refreshedTokens.ElementAt(i).Split('=');
                var token = new Cookie
                {
                    Name = splitInfo[0],
                    Value = splitInfo[1]
                };
                tokens[i] = token;
            }
            // Goes through the Cookies setter so the new tokens are written to file and copied
            // into AccessToken and RefreshToken.
            this.Cookies = tokens;
        }
    }

    /// <summary>
    /// async void, so exceptions from RestoreResultsAsync are not seen by whoever raised the event.
    /// </summary>
    public virtual async void OnAnalysisSelected(object sender, EventArgs args)
    {
        if (sender is not BaseAnalysis analysis)
            return;

        switch (analysis.Status)
        {
            case ExecutionStatus.Latest:
                analysis.Result.GetBitmap(true);
                break;
            case ExecutionStatus.Cached:
                await analysis.RestoreResultsAsync();
                analysis.Select();
                break;
        }
    }

    public abstract void OnAnalysisExecutionStarted(object sender, EventArgs args);
    public abstract void OnAnalysisExecutionCompleted(object sender, EventArgs args);

    #endregion Connection validation

    protected virtual void Initialize()
    {
        ActiveClient = this;

        // Subscribes to static events; calling Initialize more than once attaches the handlers
        // again and runs them twice.
        HttpService.Instance.ExecutionCompleted += OnHttpRequestExecutionCompleted;
        BaseAnalysis.AnalysisSelected += OnAnalysisSelected;
        BaseAnalysis.ExecutionStarting += OnAnalysisExecutionStarted;
        BaseAnalysis.ExecutionCompleted += OnAnalysisExecutionCompleted;
    }

    #region UI modal configuration

    /// <summary>
    /// Notifies the user about a new connector update.
    /// </summary>
    public abstract void NotifyUserAboutVersionUpdate(string message);

    #endregion UI modal configuration

    #region Session handling

    /// <summary>
    /// Checks if there are cookies, an access token and a refresh token for the current user.
    /// </summary>
    public bool IsAuthenticated()
    {
        // All three must be present; cookies alone are not enough if their names did not yield
        // both tokens.
        return Cookies.Length > 0
            && AccessToken != string.Empty
            && RefreshToken != string.Empty;
    }

    /// <summary>
    /// Returns the age of the <see cref="AccessToken"/> in seconds.
    /// </summary>
    public long GetIdTokenAgeSeconds()
    {
        try
        {
            // Every failure returns long.MaxValue, so callers see an unreadable token as
            // infinitely old rather than getting an error.
            if (string.IsNullOrEmpty(AccessToken))
                return long.MaxValue;

            var parts = AccessToken.Split('.');
            if (parts.Length < 2) return long.MaxValue;

            // Converts base64url to base64 alphabet and restores the dropped padding; the JWT
            // payload is the second dot-separated segment.
            var payloadJson = DataCompression.DecodeFromBase64(parts[1].Replace('-', '+').Replace('_', '/'), padding: true);

            var payload = JObject.Parse(payloadJson);
            var iat = payload.Value<long?>("iat");
            if (iat == null)
                return long.MaxValue;

            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() - iat.Value;
        }
        catch
        {
            return long.MaxValue;
        }
    }

    /// <summary>
    /// Returns the session information (tokens) after reading them from disk.
    /// </summary>
    /// <returns>User name and email</returns>
    public (string name, string email) GetSessionInfo()
    {
        return TokensHandler.GetSessionInfo(this);
    }

    /// <summary>
    /// Starts the web application instance in the specified user system browser.
    /// </summary>
    public void LaunchWebApplication()
    {
        Process.Start(new ProcessStartInfo(EndpointMap.WebDashboard()) { UseShellExecute = true });
    }

    /// <summary>
    /// Verify if there are active login tokens that should be re-used to create a session.
    /// Otherwise, a new authentication request will be required.
    /// </summary>
    public bool CanRestoreSession()
    {
        // Reading the file fills in the tokens, and the token parsing below relies on that.
        var hasTokens = TokensHandler.ReadTokensFromFile(this);
        if (!hasTokens)
            return false;

        var decodedToken = AccessToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
        var tokenExpirity = JObject
                .Parse(DataCompression.DecodeFromBase64(decodedToken, padding: true))["exp"]
                .Value<string>();

        // exp is in Unix seconds; a token whose exp has passed is refreshed synchronously before
        // settings are read.
        var tokenExpirityDate = DateTimeOffset.FromUnixTimeSeconds(long.Parse(tokenExpirity));

        // If the token is expired, attempt to refresh
        if (DateTimeOffset.UtcNow >= tokenExpirityDate)
            Task.Run(async () => await TokensHandler.RefreshCookies()).GetAwaiter().GetResult();

        var hasSettings = TokensHandler.ReadSettingsFromFile(this);
        if (!hasSettings)
            Task.Run(async () => await GetSettingsAsync()).GetAwaiter().GetResult();

        return true;
    }

    /// <summary>
    /// Clears the current project cache. Does not unload the project from the infrared servers.
    /// Also, does not remove the project object from the session.
    /// </summary>
    public void UnloadActiveProject()
    {
        ActiveProject = null;
    }

    public async Task<Project> ReloadActiveProject()
    {
        return ActiveProject == null
            ? null
            : await LoadProjectAsync(ActiveProject.UUID);
    }

    /// <summary>
    /// Gets a project by the given project id and returns its information.
    /// </summary>
    public async Task<Project> LoadProjectAsync(
        Guid projectId,
        bool makeActive = true
    )
    {
        // The set is given to the project serializer settings for this one load only.
        var connected = new HashSet<Guid>();
        var serializerSettings = Project.CreateSerializerSettings(connected);

        var project = await CommandHandler.ExecuteVerboseAsync(
            command: async () =>
                await HttpService.Instance.SendRequestAsync(
                    method: HttpMethod.Get,
                    endPoint: EndpointMap.Project(projectId),
                    body: null,
                    cookies: Cookies,
                    headers: GetHeaders(),
                    contentType: "application/json",
                    timeout: 30000
               ),
            postCommand: (responseBody) => DeserializeProjectResponse(responseBody, serializerSettings)
        );

        // With makeActive false the project is still initialized and ProjectLoaded still fires.
        if (makeActive)
            ActiveProject = project;

        await project.Initialize();
        ProjectLoaded?.Invoke(project);
        return project;
    }

    /// <summary>
    /// Deserializes the server payload answer into a project object.
    /// </summary>
    private Project DeserializeProjectResponse(
        string response,
        JsonSerializerSettings settings
    )
    {
        try
        {
            return JsonConvert.DeserializeObject<Project>(response, settings);
        }
        catch (Exception)
        {
            // Any deserialization failure is reported as an unsupported-version error, and the
            // original exception is not kept.
            throw new NotSupportedException($"Some project features are unsupported in this connector version ({Version}). Please check for an updated connector version.");
        }
    }

    /// <summary>
    /// Reloads an existing session using the current app cookies.
    /// <br></br>If no cookies exist, then it's necessary to ask the user to authenticate and authorize this connector.
    /// </summary>
    public async Task<bool> RestoreSessionAsync()
    {
        if (this.CanRestoreSession())
        {
            ActiveUser = await User.GetAsync();
            VegetationRegistry = (await VegetationService.Instance.GetRegistryAsync()) as VegetationRegistry;
            GroundMaterialRegistry = (await GroundMaterialService.Instance.GetRegistryAsync()) as GroundMaterialRegistry;
        }

        // Checked even if restoring was skipped, so tokens already held in memory still count as a
        // restored session.
        bool isRestored = this.IsAuthenticated();
        if (isRestored)
        {
            this.UserSessionReady?.Invoke(this, ActiveUser);
        }

        return isRestored;
    }

    /// <summary>
    /// Request authentication token(s) and validates a user session.
    /// </summary>
    public async Task<bool> LoginAsync(int timeout = 60000)
    {
        var auth = await Authentication.AuthenticateAsync(this, "http://localhost:29365/", timeout: timeout);

        if (!auth)
            return false;

        if (ActiveUser == null)
            ActiveUser = await User.GetAsync();

        if (ActiveUser == null)
            return false;

        // Both requests start before either is awaited, so they run at the same time.
        var restoreSessionTask = RestoreSessionAsync();
        var saveSettingsTask = GetSettingsAsync();
        await restoreSessionTask;
        await saveSettingsTask;

        return IsAuthenticated();
    }

    /// <summary>
    /// Gets and caches the default settings thats used by alnovel.
    /// </summary>
    public async Task<VisualizationSettings> GetSettingsAsync(bool saveToFile = true)
    {
        if (this.IsAuthenticated())
        {
            // Writes the raw response to file before deserializing, so a body that fails to parse
            // is still saved.
            VisualizationSettings = await CommandHandler.ExecuteVerboseAsync(
                command: async () =>
                    await HttpService.Instance.SendRequestAsync(
                        method: HttpMethod.Get,
                        endPoint: EndpointMap.VisualizationSettings(),
                        body: null,
                        cookies: Cookies,
                        headers: GetHeaders(),
                        contentType: "application/json",
                        timeout: 10000
                    ),
                postCommand: (responseBody) =>
                {
                    if (saveToFile)
                        TokensHandler.WriteSettingsToFile(responseBody);
                    return JsonConvert.DeserializeObject<VisualizationSettings>(responseBody);
                }
            );

            return VisualizationSettings;
        }

        return null;
    }

    /// <summary>
    /// Forgets the user and established tokens.
    /// </summary>
    public void Logout(
        bool clearCache = false
    )
    {
        // Sets the backing field directly so clearing the tokens does not overwrite the token
        // file; only clearCache deletes the files.
        _tokens = Array.Empty<Cookie>();
        ActiveUser = null;
        ActiveProject = null;
        AccessToken = string.Empty;
        RefreshToken = string.Empty;

        if (clearCache)
        {
            TokensHandler.DeleteCookiesFromTokenFile();
            TokensHandler.DeleteSettingsFile();
        }
    }

    #endregion Session handling
}
