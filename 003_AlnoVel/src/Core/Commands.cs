/*
 * Wraps the service's REST API as static calls that build a URL under BaseURI, serialize any
 * payload with Newtonsoft.Json, and send it through the shared CommandRunner.Instance together
 * with the client's application id, cookies, version and access token. Most methods hand back the
 * raw response string, while a few parse it into User, Project, WeatherLocation or WindDataMatrix
 * objects. The synchronous GetUser and GetProject block on their async counterparts. Static
 * delegate fields carry project, analysis, geometry and plugin notifications, and the Raise
 * helpers fire them with EventArgs.Empty. Some HTTP failures are recognised by status or text
 * inside the exception and rethrown as the coded exception types declared after the class.
 */
using AlnoVel.Core.Analysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlnoVel.Core.Utility;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;

namespace AlnoVel.Core
{
  using V2;
  public static class Commands
  {
    /// <summary>
    /// Public delegate fields rather than events, so any caller can assign, replace or invoke them
    /// directly; the Raise methods null-check before invoking.
    /// </summary>
    public static ProjectLoadedEventHandler ProjectLoaded;
    public static AnalysisCompletedEventHandler AnalysisCompleted;
    public static GeometriesRequestedEventHandler GeometriesRequested;
    public static PluginUpdateAvailableDelegate PluginUpdateAvailable;
    public static PluginDeprecatedDelegate PluginDeprecated;
    public static TokensRefreshedDelegate TokensRefreshed;

    /// <summary>
    /// Root of every URL built in this class and in Project.CreateSnapshotAsync; it is a getter
    /// returning a constant.
    /// </summary>
    internal static string BaseURI { get => @"https://preview.climate-service.example"; }

    public delegate void BrowserDownloadingEventHandler(object sender, EventArgs args);
    public static event BrowserDownloadingEventHandler BrowserDownloadingEvent;

    public static void RaiseProjectLoadedEvent (Project project)
    {
      // The project itself is passed as sender, so handlers must cast sender to reach it.
      ProjectLoaded?.Invoke(project, EventArgs.Empty);
    }

    public static void RaiseGeometriesRequestedEvent ( Project project )
    {
      GeometriesRequested?.Invoke( project, EventArgs.Empty );
    }

    public static void RaiseAnalysisCompletedEvent (BaseAnalysis analysis)
    {
      AnalysisCompleted?.Invoke(analysis, EventArgs.Empty);
    }

    public static void RaisePluginUpdateAvailableEvent ()
    {
      // The sender here is the CommandRunner singleton, not a project.
      PluginUpdateAvailable?.Invoke(CommandRunner.Instance, EventArgs.Empty);
    }

    /// <summary>
    /// Builds the login URL from the client's application id and a plugin code; when no code is
    /// given, a new random GUID string is used, so each such call yields a different code.
    /// </summary>
    private static string GetAuthUrl( IClientApp clientApp, string pluginCode = "")
    {
      if (string.IsNullOrEmpty(pluginCode))
        pluginCode = Guid.NewGuid().ToString().Replace("=", "");

      return BaseURI + "/login?plugin=" + clientApp.ApplicationId + "&infraredCode=" + pluginCode;
    }

    /// <summary>
    /// Returns the same new-project page that CreateNewProjectViaDefaultBrowser opens.
    /// </summary>
    private static string GetNewProjectUrl(IClientApp clientApp)
    {
      return BaseURI + "/projects/newproject";
    }

    /// <summary>
    /// Clears credentials locally only: cookies become an empty array and both tokens empty
    /// strings, with no request sent to the server.
    /// </summary>
    public static void UserLogout(ClientApp clientApp)
    {
      clientApp.Cookies = Array.Empty<Cookie>();
      clientApp.RefreshToken = string.Empty;
      clientApp.AccessToken = string.Empty;
    }

    /// <summary>
    /// Runs GetUserAsync on the thread pool and blocks until it ends; an exception from it reaches
    /// the caller wrapped in an AggregateException thrown by Wait.
    /// </summary>
    public static User GetUser( ClientApp clientApp )
    {
      User currentUser = null;

      Task.Run( async () => 
      {  currentUser = await GetUserAsync( clientApp ) ; 

      } ).Wait();

      return currentUser;
    }

    public static Project GetProject(ClientApp clientApp, Guid projectId)
    {
      Project project = null;

      Task.Run(async () =>
      {    project = await GetProjectAsync(clientApp, projectId);  } 
      ).Wait();

      // Copies each dictionary key into its analysis's Id; the Project back-reference was already
      // set inside GetProjectAsync.
      foreach (Guid analysisId in project.Analyses.Keys)
      {
        project.Analyses[analysisId].Id = analysisId;
        project.Analyses[analysisId].Project = project;
      }
      
      return project;
    }

    /// <summary>
    /// An empty response yields false; otherwise the boolean "success" field of the JSON reply is
    /// the result.
    /// </summary>
    public static async Task<bool> VerifyTokens(ClientApp clientApp)
    {
      string url = BaseURI + "/api/tokens/verify";
      bool result = false;

      var jsonResponse = await CommandRunner.Instance.GetAsync(url, clientApp.ApplicationId, clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, 30000);

      if(!string.IsNullOrEmpty(jsonResponse))
        result = JObject.Parse(jsonResponse)["success"].Value<bool>();

      return result;
    }

    /// <summary>
    /// Sends a GET to the verify endpoint with the current credentials and completes once it
    /// returns.
    /// </summary>
    public static async Task RefreshTokens(ClientApp clientApp)
    {
      string url = BaseURI + "/api/verify";

      var jsonResponse = await CommandRunner.Instance.GetAsync(url, clientApp.ApplicationId, clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, 30000);

    }

    [Obsolete]
    public static async Task<User> GetUserAsync(ClientApp clientApp)
    {
      string url = BaseURI + "/api/users";
      var jsonResponse = await CommandRunner.Instance.GetAsync(url, clientApp.ApplicationId, clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, 30000);

      // The "user does not exist" text is checked before emptiness, and an empty reply is reported
      // as a deprecated plugin rather than a missing user.
      if (jsonResponse.Contains("user does not exist"))
        throw new Exception("User does not exist");
      else if (jsonResponse == string.Empty)
        throw new Exception("Plugin Deprecated. Update to continue");

      return JsonConvert.DeserializeObject<User>( jsonResponse );
    }

    public static async Task<Project> GetProjectAsync(ClientApp clientApp, Guid projectId)
    {
      string url = $"{BaseURI}/api/projects/{projectId}";

      var jsonResponse = await CommandRunner.Instance.GetAsync(url, clientApp.ApplicationId, clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, 30000);
      // TypeNameHandling.None keeps any $type metadata in the reply from choosing concrete types
      // during deserialization.
      var projectDTO = JsonConvert.DeserializeObject<Project>(jsonResponse, new JsonSerializerSettings()
      {
        TypeNameHandling = TypeNameHandling.None
      }
      );

      // Gives every analysis a back-reference to the deserialized project object.
      foreach (var analysis in projectDTO.Analyses.Values)
        analysis.Project = projectDTO;

      return projectDTO;
    }

    public static void CreateNewProjectViaDefaultBrowser()
    {
      string url = Commands.BaseURI + "/projects/newproject";

      ProcessStartInfo procInfo = new ProcessStartInfo()
      {
        FileName = url,
        UseShellExecute = true
      };

      // UseShellExecute = true lets a URL serve as FileName, so the OS shell opens it with the
      // default browser.
      Process.Start(procInfo);
    }

    public static async Task<WeatherLocation> GetClosestWeather(ClientApp clientApp, PointF coordinates)
    {
      // Coordinates are formatted with the invariant culture, so the query always has a '.' decimal
      // mark.
      string url = $@"{BaseURI}/api/weatherloc?lng={coordinates.X.ToString(CultureInfo.InvariantCulture)}&lat={coordinates.Y.ToString(CultureInfo.InvariantCulture)}";
      
      WeatherLocation weatherLocation = null;
      // The reply is deserialized loosely; if it is not a JSON object, the "as" cast yields null.
      JObject jsonResponse = JsonConvert.DeserializeObject(await CommandRunner.Instance.GetAsync(url, clientApp.ApplicationId, clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, 30000)) as JObject;

      // A result is built only when both "id" and "location_data" exist, otherwise null is
      // returned; for example, {"id":"w1","location_data":{...}} gives a WeatherLocation read from
      // the inner object with Id "w1".
      if (jsonResponse.ContainsKey("id") &&
        jsonResponse.ContainsKey("location_data"))
      {
        string id = jsonResponse.GetValue("id").ToObject<string>();
        JObject json = jsonResponse.GetValue("location_data") as JObject;

        weatherLocation = json.ToObject<WeatherLocation>();
        weatherLocation.Id = id;
      }

      return weatherLocation;
    }

    /// <summary>
    /// Sends the analysis only when Project.CanAddAnalysis finds no structurally equal one already
    /// present; otherwise no request is made and the literal "{}" is returned.
    /// </summary>
    public static async Task<string> AddAnalysisSettingAsync(ClientApp clientApp, Project project, BaseAnalysis analysis)
    {
      string result = "{}";
      if (project.CanAddAnalysis(analysis))
      {
        string url = $"{BaseURI}/api/projects/{project.UUID}/analysis";
        result = await CommandRunner.Instance.PatchAsync(url, clientApp.ApplicationId, JsonConvert.SerializeObject(analysis, Formatting.None), clientApp.Cookies,
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);

        return result;
      }

      return result;
    }

    #region Async Methods
    /// <summary>
    /// The same PATCH as the overload above, addressed by project id and without the duplicate
    /// check.
    /// </summary>
    public static async Task<string> AddAnalysisSettingAsync(ClientApp clientApp, Guid projectId, BaseAnalysis analysis)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/analysis";
      return await CommandRunner.Instance.PatchAsync(url, clientApp.ApplicationId, JsonConvert.SerializeObject(analysis, Formatting.None), clientApp.Cookies, 
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000 );
    }

    [Obsolete]
    public static async Task<string> AddGeometryToProjectAsync(ClientApp clientApp, Guid projectId, dotbim.Mesh mesh)
    {
      // Each coordinate goes to float through its text form; ToString and float.Parse both use the
      // current culture, so the round trip stays consistent within one process.
      GeometryContainer geometryContainer = new()
      {
        Mesh = mesh,
        MeshId = mesh.MeshId,
        Coordinates = mesh.Coordinates.Select(c => float.Parse( c.ToString() ) ).ToArray(),
        Indices = mesh.Indices.ToArray()
      };

      // The single geometry is sent under a freshly generated key, so repeated calls never reuse a
      // key.
      Dictionary<Guid, GeometryContainer> geometries = new() { { Guid.NewGuid(), geometryContainer } };
      string url = $"{BaseURI}/api/projects/{projectId}/geometries";

      return await CommandRunner.Instance.PatchAsync(url, clientApp.ApplicationId, JsonConvert.SerializeObject(geometries, Formatting.None), clientApp.Cookies, null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);
    }

    public static async Task<string> UpdateGeometriesInProjectAsync(ClientApp clientApp, Guid projectId, IEnumerable<dotbim.Mesh> geometries)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/geometries";

      Dictionary<string, string> payload = new();

      // All meshes are serialized into one JSON array, passed to Helpers.ZipAndEncodeToBase64Async
      // with the entry name "payload", and the returned text becomes the value of "geometries".
      string encodedGeometry = await Helpers.ZipAndEncodeToBase64Async( JsonConvert.SerializeObject( geometries.ToArray(), Formatting.None ), "payload" );
      payload.Add( "geometries", encodedGeometry );
      
      string jsonPayload = JsonConvert.SerializeObject(payload, Formatting.None);

      try
      {
        return await CommandRunner.Instance.PutAsync( url, clientApp.ApplicationId, jsonPayload, clientApp.Cookies,
          null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);
      }
      catch (System.Net.Http.HttpRequestException httpEx) when (httpEx.ToString().Contains("413"))
      {
        throw new GeometryException("G101: Geometry too big. Simplify geometry and try again.");
      }
    }

    public static async Task<string> ClearGeometryFromProjectAsync(ClientApp clientApp, Guid projectId)
    {
      // Uses the same envelope as UpdateGeometriesInProjectAsync, but with an encoded empty array,
      // so the PUT carries zero geometries.
      string payloadJson = await Helpers.ZipAndEncodeToBase64Async(@"[]", "payload");

      string jsonPayload = JObject.FromObject(new Dictionary<string, string>
      {
        { "geometries", payloadJson }
      }).ToString(Formatting.None);

      string url = $"{BaseURI}/api/projects/{projectId}/geometries";

      return await CommandRunner.Instance.PutAsync(url, clientApp.ApplicationId, jsonPayload, clientApp.Cookies, 
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);
    }

    public static async Task<List<string>> AddAnalysisSettingsToProjectAsync(ClientApp clientApp, Guid projectId, IEnumerable<BaseAnalysis> analyses)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/analysis";
      List<string> jsonResponse = new();

      // One PATCH per analysis, each awaited before the next, with responses kept in input order;
      // empty input sends nothing and returns an empty list, and a failure midway stops the loop
      // after earlier analyses have already been sent.
      foreach (BaseAnalysis analysis in analyses)
      {
        string result = await CommandRunner.Instance.PatchAsync(url, clientApp.ApplicationId, JsonConvert.SerializeObject(analysis, Formatting.None), clientApp.Cookies, 
          null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);

        jsonResponse.Add(result);
      }
      return jsonResponse;
    }

    public static async Task<string> UpdateAnalysis(ClientApp client, Guid projectId, IEnumerable<Analysis<IAnalysis>> analysisCollecction)
    {
      // HasTokens is checked before any request; without tokens, AuthenticationException A101 is
      // thrown and nothing is sent.
      if (client.HasTokens())
      {
        string url = $"{BaseURI}/api/projects/{projectId}/analysis";
        string updateResult = string.Empty;

        try
        {
          // The whole collection is sent in one PUT as a single JSON array.
          updateResult = await CommandRunner.Instance.PutAsync(url, client.ApplicationId, JsonConvert.SerializeObject(analysisCollecction, Formatting.None), client.Cookies, 
            null, client.Version, client.AccessToken, "application/json", 10000);

          if (!string.IsNullOrEmpty(updateResult))
            return updateResult;

          // This ServerException is not an HttpRequestException, so neither catch below intercepts
          // it and it reaches the caller unchanged.
          throw new ServerException("S204: Empty response from server. Try again after sometime.");
        }
        catch (System.Net.Http.HttpRequestException e104) when (e104.Message.Contains("403"))
        {
          throw new AuthenticationException("A102: Your subscription is inactive. Please renew to continue using the app.");
        }
        catch ( System.Net.Http.HttpRequestException httpEx ) when ( httpEx.Message.Contains("505") )
        {
          throw new VersionMismatchException( $@"V101: The current version ({client.Version}) of the application is no longer supported. Please update to continue using the app.");
        }
      }
      else
        throw new AuthenticationException("A101: Tokens not found. Authenticate and try again to continue.");
    }

    public static async Task<string> UpdateAnalysisSettingsInProjectAsync(ClientApp clientApp, Guid projectId, IEnumerable<BaseAnalysis> analyses)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/analysis";
      
      // Wraps the analyses as {"settings":[...]} in one PUT; unlike UpdateAnalysis, there is no
      // token check and no error mapping.
      var payload = new Dictionary<string, BaseAnalysis[]> {
      {"settings",  analyses.ToArray() }
      };

      return await CommandRunner.Instance.PutAsync(url, clientApp.ApplicationId, JsonConvert.SerializeObject(payload, Formatting.None), clientApp.Cookies, 
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);
    }

    public static async Task<string> ClearAnalysisSettingsFromProjectAsync(ClientApp clientApp, Guid projectId)
    {
      // The same "settings" envelope as UpdateAnalysisSettingsInProjectAsync, with an empty array.
      string emptyPayload = "{\"settings\":[]}";

      string url = $"{BaseURI}/api/projects/{projectId}/analysis";

      return await CommandRunner.Instance.PutAsync(url, clientApp.ApplicationId, emptyPayload, clientApp.Cookies,
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000 );
    }

    public static async Task<string> RemoveAnalysisSettingFromProjectAsync(ClientApp clientApp, Guid projectId, Guid analysisId)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/analysis/{analysisId}";

      // A DELETE addressed by project and analysis id; the raw reply is returned.
      return await CommandRunner.Instance.DeleteAsync(url, clientApp.ApplicationId, clientApp.Cookies,
        null, clientApp.Version, clientApp.AccessToken, 10000);
    }

    public static async Task<string> RemoveProjectGeometryFromProjectAsync(ClientApp clientApp, Guid projectId, Guid geometryId)
    {
      string url = $"{BaseURI}/api/projects/{projectId}/geometries/{geometryId}";

      // A DELETE addressed by project and geometry id; the raw reply is returned.
      return await CommandRunner.Instance.DeleteAsync(url, clientApp.ApplicationId, clientApp.Cookies,
        null, clientApp.Version, clientApp.AccessToken, 10000);
    }

    public static async Task<string> GetWindData(ClientApp clientApp, Project project, int directions = 16)
    {
      // The filter asks for "top" = directions, 16 by default; the endpoint URL reads
      // project.Weather.Id, so Weather must be set.
      string payload = JObject.FromObject(new { 
        type = "wind",
        filter = new { 
          top = directions
        }
      }).ToString(Formatting.None);

      string url = $"{BaseURI}/api/weather/{project.Weather.Id}/data";

      return await CommandRunner.Instance.PostAsync(url, clientApp.ApplicationId, payload, clientApp.Cookies,
        null, clientApp.Version, clientApp.AccessToken, "application/json", 10000);
    }

    public static async Task<WindDataMatrix> GetWindMatrix(ClientApp client, Project project, WindComfortDirections directions = WindComfortDirections.Eight)
    {
      // The enum is converted through JToken.FromObject, so its JSON form follows however Json.NET
      // serializes WindComfortDirections.
      string payload = JObject.FromObject(new
      {
        type = "wind",
        filter = new
        {
          top = JToken.FromObject( directions )
        }
      }).ToString(Formatting.None);

      string url = $"{BaseURI}/api/weather/{project.Weather.Id}/data";

      // The reply must parse as a JSON array, and each element becomes a WindDataItem at the same
      // index.
      JArray result = JArray.Parse( await CommandRunner.Instance.PostAsync(url, client.ApplicationId, payload, client.Cookies,
        null, client.Version, client.AccessToken, "application/json", 10000) );
      WindDataItem[] windData = new WindDataItem[result.Count];

      for (int i = 0; i < result.Count; i++)
        windData[i] = result[i].ToObject<WindDataItem>();

      return new WindDataMatrix() { WindData = windData };
    }
    #endregion Async Methods
  }

  /// <summary>
  /// Exception types that carry coded messages, such as A101/A102/A104 for authentication and V101
  /// for unsupported versions.
  /// </summary>
  public class AuthenticationException : Exception
  {
    public AuthenticationException() { }
    public AuthenticationException(string message) : base(message) { }
  }

  public class VersionMismatchException : Exception
  {
    public VersionMismatchException() { }
    public VersionMismatchException(string message) : base(message) { }
  }

  public class ServerException : Exception
  {
    public ServerException() { }
    public ServerException(string message) : base(message) { }
  }

  /// <summary>
  /// GeometryException is thrown as G101 when a geometry upload fails with 413.
  /// </summary>
  public class GeometryException : Exception
  {
    public GeometryException() { }
    public GeometryException(string message) : base(message) { }
  }

  /// <summary>
  /// SnapshotException is raised only by Project.CreateSnapshotAsync, when the server reports a
  /// missing analysis result.
  /// </summary>
  public class SnapshotException : Exception
  {
    public SnapshotException() { }
    public SnapshotException(string message) : base(message) { }
  }
}
