/*
 * Holds a cloud project as deserialized from the service: identity, address, site box and centre,
 * weather, and Guid-keyed dictionaries of analyses and geometries. Commands.GetProjectAsync fills
 * it and links each analysis back to it, and the parameterless constructor ensures both
 * dictionaries exist when the JSON leaves them out. Instance methods decide whether an analysis
 * may be added, rebuild geometries from dotbim meshes, and return the site box as a rectangle.
 * They also post a named snapshot, mapping recognised server error texts to coded exceptions.
 */
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using dotbim;

namespace AlnoVel.Core
{
  public class Project
  {
    #region Public Properties
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("accountId")]
    public Guid AccountId { get; set; } = Guid.Empty;

    /// <summary>
    /// True while AccountId is still Guid.Empty, that is, when no account id was set or
    /// deserialized.
    /// </summary>
    [JsonIgnore]
    public bool IsPlaceholder { get { return AccountId == Guid.Empty; } }

    [JsonProperty("uuid")]
    public Guid UUID { get; set; } = Guid.Empty;

    [JsonProperty("archived")]
    public bool Archived { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("address")]
    public string Address { get; set; } = string.Empty;

    [JsonProperty("city")]
    public string City { get; set; } = string.Empty;

    [JsonProperty("region")]
    public string Region { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;

    /// <summary>
    /// For example, City "Lyon" and Country "France" give "Lyon, France"; empty parts still leave
    /// the ", ".
    /// </summary>
    [JsonIgnore]
    public string AddressTag { get { return $@"{City}, {Country}"; } }

    [JsonProperty("location")]
    public object Location { get; set; }

    [JsonProperty("size")]
    public PointF Size { get; set; }

    /// <summary>
    /// Read by GetSiteBoundary as [0,0] = x, [0,1] = y, [1,0] = width and [1,1] = height.
    /// </summary>
    [JsonProperty("box")]
    public float[,] Box { get; internal set; } = new float[2, 2];

    [JsonProperty("center")]
    public float[] Center { get; set; } = new float[2];

    [JsonProperty("weather")]
    public Weather Weather { get; set; }

    [JsonProperty("buildingIds")]
    public float[] BuildingIds { get; set; } = Array.Empty<float>();

    [JsonProperty("dateCreated")]
    public DateTime DateCreated { get; internal set; } = DateTime.MinValue;

    [JsonProperty("dateModified")]
    public DateTime DateModified { get; internal set; } = DateTime.MinValue;

    [JsonProperty("analysis")]
    public Dictionary<Guid, BaseAnalysis> Analyses { get; set; }

    [JsonProperty("geometries")]
    public Dictionary<Guid, GeometryContainer> Geometries { get; set; }

    #endregion Public Properties

    [JsonIgnore]
    public int AnalysisCount { get => Analyses.Count; }

    [JsonIgnore]
    public int GeometryCount { get => Geometries.Count; }

    [JsonConstructor]
    public Project()
    {
      // Both dictionaries start empty so the count properties and the add and patch methods work
      // on a fresh or partly filled project.
      Analyses = new Dictionary<Guid, BaseAnalysis>();
      Geometries = new Dictionary<Guid, GeometryContainer>();
    }
    
    #region Public Methods
    /// <summary>
    /// Requires stored tokens, and posts the name and description (nulls sent as empty strings) to
    /// the snapshot endpoint addressed by UUID, not Id.
    /// </summary>
    public async Task<string> CreateSnapshotAsync(ClientApp client, string name, string description)
    {
      if (client.HasTokens())
      {
        string url = $"{Commands.BaseURI}/api/projects/{this.UUID}/snapshots";
        string payload = new JObject { ["name"] = name ?? string.Empty, ["description"] = description ?? string.Empty }.ToString(Formatting.None);
        string result = string.Empty;

        try
        {
          result = await CommandRunner.Instance.PostAsync(url, client.ApplicationId, payload, client.Cookies, 
            null, client.Version, client.AccessToken, "application/json", 30000);

          if (!string.IsNullOrEmpty(result))
            return result;

          throw new ServerException("S204: Empty response from server. Try again after sometime.");
        }

        catch (System.Net.Http.HttpRequestException httpEx) when (httpEx.Message.Contains("400") && httpEx.Message.Contains("nothing to save.") )
        {
          throw new Exception("N100: Snapshot Aborted. No new changes in project detected.");
        }
        catch (System.Net.Http.HttpRequestException httpEx) when (httpEx.Message.Contains("400") && httpEx.Message.Contains("There are pending analysis to run."))
        {
          throw new Exception("N101: Pending Analysis. Update all analysis results and try again.");
        }
        catch ( System.Net.Http.HttpRequestException e104 ) when (e104.Message.Contains("403") && e104.Message.Contains("Subscription not active"))
        {
          throw new AuthenticationException("A102: Your subscription is inactive. Please renew to continue using the app.");
        }
        catch (System.Net.Http.HttpRequestException httpEx) when (httpEx.Message.Contains("403") && httpEx.Message.Contains("Cannot read properties of undefined"))
        {
          throw new AuthenticationException("A104: Unsupported Client.");
        }
        catch (System.Net.Http.HttpRequestException httpEx) when ( httpEx.Message.Contains("505") )
        {
          throw new VersionMismatchException( $@"V101: The current version ({client.Version}) of the application is no longer supported. Please update to continue using the app.");
        }

        catch (System.Net.Http.HttpRequestException httpEx) when (httpEx.Message.Contains("Missing result for analysis result"))
        {
          throw new SnapshotException("N101: Pending Analysis. Update all analysis results and try again.");
        }

        catch (Exception)
        {
          throw;
        }
      }
      else
        throw new AuthenticationException("A101: Tokens not found. Authenticate and try again to continue.");
    }

    public bool CanAddAnalysis2(ClientApp client, BaseAnalysis analysis)
    {
      // Heat-stress, cold-stress and thermal-comfort analyses are refused when the client's local
      // visualization settings have no entry for this project's weather id; every other type is
      // allowed.
      if (new string[] { "heat-stress", "cold-stress", "thermal-comfort" }.Contains(analysis.Type) && 
        !client.VisualizationSettings.Local.ContainsKey(this.Weather.Id)                    )
        return false;
      else
        return true;
    }

    public bool CanAddAnalysis(BaseAnalysis analysis)
    {
      // Each existing analysis is compared with the candidate as a JSON tree via
      // JToken.DeepEquals, so every serialized property counts toward equality; one match returns
      // false, and an empty Analyses returns true.
      foreach (var a in Analyses.Values)
      {
        if (JToken.DeepEquals(JObject.FromObject(a), JObject.FromObject(analysis)))
          return false;
      }
      return true;
    }

    public RectangleF GetSiteBoundary() => new RectangleF(Box[0, 0], Box[0, 1], Box[1, 0], Box[1, 1]);

    public void PatchGeometries(IEnumerable<Mesh> meshes, bool syncToCloud = false)
    {
      // Clearing first also empties the old dictionary for anyone still holding a reference to it.
      Geometries.Clear();
      Geometries = new Dictionary<Guid, GeometryContainer>();

      foreach (Mesh m in meshes)
      {
        // One container per mesh under a new random Guid, so keys change on every call; values
        // pass through their text form in the current culture, and MeshId keeps its default.
        GeometryContainer geometryContainer = new GeometryContainer()
        {
          Mesh = m,
          Coordinates = m.Coordinates.Select(number => float.Parse(number.ToString())).ToArray(),
          Indices = m.Indices.Select(number => int.Parse(number.ToString())).ToArray()
        };

        Geometries.Add(Guid.NewGuid(), geometryContainer);
      }
    }

    #endregion Public Methods

    public override string ToString()
    {
      // For example, Name "Site A" gives "<Project> Site A".
      return $@"<Project> {this.Name}";
    }
  }
}
