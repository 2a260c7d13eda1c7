/*
 * Declares a member-less type that JSON.NET creates through its private constructor.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core {
  public class AnalysisFrame {
    [JsonConstructor]
    private AnalysisFrame() { }
  }
}
