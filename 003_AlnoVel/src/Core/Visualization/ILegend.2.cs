using System.Drawing;

namespace AlnoVel.Core.Visualization
{
  /// <summary>
  /// Contract for a legend key; Colors and Labels are read together, so entries presumably pair by
  /// index.
  /// </summary>
  public interface ILegend
  {
    /// <summary>
    /// The set of colors that match this gradient.
    /// </summary>
    Color[] Colors { get; }

    /// <summary>
    /// The set of labels that match this gradient.
    /// </summary>
    string[] Labels { get; }
  }
}
