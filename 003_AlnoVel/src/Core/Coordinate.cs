/*
 * A plain X/Y/Z point of doubles, serialized under uppercase JSON names.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core
{
  public class Coordinate
  {
    [JsonProperty("X")]
    public double X { get; set; }

    [JsonProperty("Y")]
    public double Y { get; set; }

    [JsonProperty("Z")]
    public double Z { get; set; }
  }
}
