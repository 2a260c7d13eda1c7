using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlnoVel.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AlnoVel.Core;

namespace AlnoVel.Core {
  /// <summary>
  /// Cookies are the source of truth; AccessToken and RefreshToken are taken from cookies whose
  /// names end in "idToken" and "refreshToken".
  /// </summary>
  public abstract class ClientApp : IClientApp {
    public virtual string AccessToken {
      get;
      set;
    } = string.Empty;
    public virtual string RefreshToken {
      get;
      set;
    } = string.Empty;
    public virtual Cookie[] Cookies {
      get;
      set;
    } = Array.Empty<Cookie>();
    public abstract string Version { get; }

    public abstract string ApplicationId { get; }

    public virtual User CurrentUser {
      get;
      set;
    }
    public virtual Project CurrentProject {
      get;
      set;
    }

    public AnalysisVisualizationSettings VisualizationSettings { get; internal set; }

    // Methods
    public void OnTokensRefreshed(object sender, EventArgs args) {
      HttpResponseMessage message = sender as HttpResponseMessage;

      // Runs only when the sender is a response that carries Set-Cookie headers. The renewed
      // cookies replace those of the same name; the other session cookies are kept.
      if (message != null && CommandRunner.TryGetCookies(message, "Set-Cookie", out List<Cookie> cookies)) {
        UpdateCookies(Cookies.Where(kept => !cookies.Any(renewed => renewed.Name == kept.Name)).Concat(cookies).ToArray());
      }
    }
    // This method is called for updating cookie values in the client
    public void UpdateCookies(Cookie[] cookies, bool save = true) {
      // update local instance
      Cookies = cookies;
      foreach (Cookie cookie in Cookies) {
        if (cookie.Name.EndsWith("refreshToken")) {
          RefreshToken = cookie.Value;
        }
        if (cookie.Name.EndsWith("idToken")) {
          AccessToken = cookie.Value;
        }
      }
      if (save) {
        // save cookies to file
        SaveCookiesToFile();
        // save settings to file
        try {
          SaveSettingsToFile();
        } catch (System.Exception) {

          throw;
        }
      }
    }

    public void SaveCookiesToFile(string fileName = "user.json") {
      string appSettingsFolder = Helpers.GetApplicationSettingsFolder("AlnoVel");
      string userSettingsFilePath = Path.Combine(appSettingsFolder, fileName);

      // Create the JSON object for cookies
      var statusJson = new JObject {
        ["cookies"] = JToken.FromObject(Cookies.ToDictionary(cookie => cookie.Name, cookie => cookie.Value))
      };

      if (!File.Exists(userSettingsFilePath)) File.Create(userSettingsFilePath).Close();
      File.WriteAllText(userSettingsFilePath, statusJson.ToString(Newtonsoft.Json.Formatting.Indented));
    }

    public void SaveSettingsToFile(string fileName = "settings.json") {
      string appSettingsFolder = Helpers.GetApplicationSettingsFolder("AlnoVel");
      string fileContents = string.Empty;

      // Blocks the caller until the settings request finishes; its errors reach the caller.
      Task.Run(async () => {
        fileContents = await this.GetAnalysisVisualizationSettingsAsync();
      }).GetAwaiter().GetResult();

      string userSettingsFilePath = Path.Combine(appSettingsFolder, fileName);
      if (!File.Exists(userSettingsFilePath)) File.Create(userSettingsFilePath).Close();
      File.WriteAllText(userSettingsFilePath, fileContents);
    }

    /// <summary>
    /// Throws when settings.json does not exist yet.
    /// </summary>
    public AnalysisVisualizationSettings ReadSettingsFromFile() {
      // Get user settings file from local app data folder
      string filePath = Path.Combine(Helpers.GetApplicationSettingsFolder("AlnoVel"), "settings.json");

      // Read the contents of the file
      string jsonContent = File.ReadAllText(filePath);

      // Deserialize settings to dictionary
      AnalysisVisualizationSettings settings = JsonConvert.DeserializeObject<AnalysisVisualizationSettings>(jsonContent);

      // Store to instance
      VisualizationSettings = settings;

      return settings;
    }

    public Cookie[] ReadCookiesFromFile() {
      // Get cookies file from local app data folder
      string filePath = Path.Combine(Helpers.GetApplicationSettingsFolder("AlnoVel"), "user.json");

      // Read the contents of the file
      string fileContent = File.ReadAllText(filePath);

      // Parse the contents as JSON
      JObject json = JObject.Parse(fileContent);

      // Extract the cookies 
      JObject cookiesJson = json["cookies"].ToObject<JObject>();

      List<Cookie> cookies = new List<Cookie>();
      foreach (var cookieItem in cookiesJson) {
        var cookie = new Cookie(cookieItem.Key, cookieItem.Value.Value<string>());

        cookies.Add(cookie);
      }

      // Update the instance
      UpdateCookies(cookies.ToArray(), false);

      return Cookies;
    }

    public async Task<string> GetAnalysisVisualizationSettingsAsync() {
      if (HasTokens()) {
        // Build URL
        string url = $"{Commands.BaseURI}/api/inference-models-registry";

        string responseContent = string.Empty;

        // Get response from API
        try {
          // The body is returned as raw JSON text so SaveSettingsToFile can write it out
          // unchanged.
          responseContent = await CommandRunner.Instance.GetAsync(url, ApplicationId, Cookies, version: Version, accessToken: AccessToken);

          if (!string.IsNullOrEmpty(responseContent)) return responseContent;
          else throw new ServerException("S204: Empty response from server. Try again after sometime.");
        } catch (HttpRequestException httpEx) when (httpEx.Message.Contains("403") && httpEx.Message.Contains("Subscription not active")) {
          throw new AuthenticationException("A102: Your subscription is inactive. Please renew to continue using the app.");
        }
        catch (HttpRequestException httpEx) when (httpEx.Message.Contains("403") && httpEx.Message.Contains("Cannot read properties of undefined")) {
          throw new AuthenticationException("A104: Unsupported Client.");
        }
        catch (HttpRequestException httpEx) when (httpEx.Message.Contains("505")) {
          throw new VersionMismatchException($"V101: The current version ({Version}) of the application is no longer supported. Please update to continue using the app.");
        }
      }
      else {
        throw new AuthenticationException("A101: Tokens not found. Authenticate and try again to continue.");
      }
    }

    public bool Authenticate() {
      bool status = false;

      Task.Run(async () => {
        status = await Authenticator.AuthenticateAsync2(this);
      }).Wait();

      return status;
    }

    public async Task<bool> AuthenticateAsync() {
      // Authenticate the client
      var status = await Authenticator.AuthenticateAsync2(this);

      // Runs even when sign-in returns false, and throws if no settings file has been written.
      this.ReadSettingsFromFile();
      return status;
    }

    public User GetUser() {
      // Blocks the caller; CurrentUser keeps its old value when this throws.
      Task.Run(async () => {
        await GetUserAsync();
      }).Wait();

      return CurrentUser;
    }

    // This method is called to get the user profile
    public async Task<User> GetUserAsync() {
      if (HasTokens()) {
        // Build URL
        string url = $"{Commands.BaseURI}/api/users";

        try {
          var responseContent = await CommandRunner.Instance.GetAsync(url, ApplicationId, Cookies, version: Version, accessToken: AccessToken);

          if (!string.IsNullOrEmpty(responseContent)) {
            // Desearlize JSON and return User object
            CurrentUser = JsonConvert.DeserializeObject<User>(responseContent);
            return CurrentUser;
          } else throw new ServerException("S204: Empty response from server. Try again after sometime.");
        } catch (HttpRequestException httpEx) when (httpEx.Message.Contains("403")) {
          throw new AuthenticationException("A102: Your subscription is inactive. Please renew to continue using the app.");
        }
        catch (HttpRequestException httpEx) when (httpEx.Message.Contains("505")) {
          throw new VersionMismatchException($"V101: The current version ({Version}) of the application is no longer supported. Please update to continue using the app.");
        }
      }
      else {
        throw new AuthenticationException("A101: Tokens not found. Authenticate and try again to continue.");
      }
    }

    // This method is called to refresh the user details
    public void RefreshCurrentUser() {
      Task.Run(async () => {
        CurrentUser = await GetUserAsync();
      }).Wait();
    }

    // This method is called to validate if tokens are present
    public bool HasTokens() {
      // Needs at least three cookies and both tokens set; any missing part means not signed in.
      if (Cookies != null && Cookies.Length >= 3 && AccessToken?.Length > 0 && RefreshToken?.Length > 0) return true;
      else return false;
    }

    // This method is called to logout user
    public void UserLogout() {
      // clear infrared cookies
      Cookies = Array.Empty<Cookie>();
      RefreshToken = string.Empty;
      AccessToken = string.Empty;
    }

    // This method is called to refresh project details
    public void ReloadProject() {
      Task.Run(async () => {
        // Throws when there is no CurrentProject.
        CurrentProject = await Commands.GetProjectAsync(this, CurrentProject.UUID);
      }).GetAwaiter().GetResult();
    }
  }
}
