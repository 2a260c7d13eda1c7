/*
 * Keeps one lazily created client that identifies itself to the core client as "Grasshopper3d",
 * with a three-part version taken from this assembly. It also relays the core's plugin-update,
 * deprecation and token-refresh events to the Rhino command line. Every message is written through
 * RhinoApp.InvokeOnUiThread, so it runs on Rhino's UI thread whichever thread raises the event.
 * SetTokens writes credentials straight onto the base client.
 */
using Grasshopper.Kernel;
using AlnoVel.Core;
using Rhino;
using Rhino.Display;
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper
{
  public sealed class Client : ClientApp
  {
    private static readonly object _lock = new object();
    private static ClientApp _instance;

    /// <summary>
    /// The constructor is private, so Instance is the only way to get a client. Removing each
    /// handler before adding it stops this instance from holding the same handler twice.
    /// </summary>
    Client() : base()
    {
      Commands.PluginUpdateAvailable -= OnPluginUpdateAvailable;
      Commands.PluginUpdateAvailable += OnPluginUpdateAvailable;

      Commands.PluginDeprecated -= OnPluginDeprecated;
      Commands.PluginDeprecated += OnPluginDeprecated;

      Commands.TokensRefreshed -= OnTokensRefreshed;
      Commands.TokensRefreshed += OnTokensRefreshed;
    }

    #region Singleton
    public static ClientApp Instance
    {
      get
      {
        // The first check skips the lock once the client exists. The second check, inside the
        // lock, stops two threads that both saw null from each building a client.
        if (_instance == null)
        {
          lock (_lock)
          {
            if (_instance == null)
            {
              _instance = new Client();
            }
          }
        }
        return _instance;
      }
    }
    #endregion

    public override string ApplicationId => "Grasshopper3d";

    public override string Version
    {
      get
      {
        var version = typeof(Client).Assembly.GetName().Version;
        return $"{version.Major}.{version.Minor}.{version.Build}";
      }
    }

    public DisplayMaterial PrimaryMaterial
    {
      get
      {
        // Each read builds a new cyan material rather than reusing one.
        return new DisplayMaterial(Color.Cyan);
      }
    }

    public void OnPluginUpdateAvailable(object sender, EventArgs e)
    {
      RhinoApp.InvokeOnUiThread(new Action(() =>
      {
        RhinoApp.WriteLine("AlnoVel: A New version of AlnoVel is available.");
      }), null);
    }

    public void OnPluginDeprecated(object sender, EventArgs e)
    {
      RhinoApp.InvokeOnUiThread(new Action(() =>
      {
        RhinoApp.WriteLine("AlnoVel: This version of the plugin is deprecated. Please update to continue.");
      }), null);
    }

    public void OnTokensRefreshed(object sender, EventArgs args)
    {
      // The base client handles the refresh before the message is queued.
      base.OnTokensRefreshed(sender, args);
      RhinoApp.InvokeOnUiThread(new Action(() =>
      {
        RhinoApp.WriteLine("AlnoVel: Tokens were refreshed!");
      }), null);
    }

    /// <summary>
    /// The refresh token defaults to an empty string, so passing only an access key also overwrites
    /// any stored refresh token.
    /// </summary>
    public void SetTokens(string accessKey, string refreshToken = "")
    {
      AccessToken = accessKey;
      RefreshToken = refreshToken;
    }
  }
}
