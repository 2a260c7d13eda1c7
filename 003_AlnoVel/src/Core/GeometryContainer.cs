/*
 * The JSON shape of one project geometry: a dotbim mesh with flattened float coordinates and int
 * indices.
 */
using dotbim;
using Newtonsoft.Json;
using System;


namespace AlnoVel.Core
{
  public class GeometryContainer
  {
    [JsonProperty("mesh")]
    public Mesh Mesh { get; set; }

    /// <summary>
    /// int.MinValue marks a container whose mesh id was never set.
    /// </summary>
    [JsonProperty("mesh_id")]
    public int MeshId { get; set; } = int.MinValue;

    [JsonProperty("coordinates")]
    public float[] Coordinates { get; set; } = Array.Empty<float>();

    /// <summary>
    /// Json.NET still reads and writes this private property because of its JsonProperty attribute.
    /// </summary>
    [JsonProperty("coords")]
    private Coordinate Coords { get; set; }

    [JsonProperty("indices")]
    public int[] Indices { get; set; } = Array.Empty<int>();
    
  }
}
