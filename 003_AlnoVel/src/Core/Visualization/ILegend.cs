using System.Drawing;

namespace AlnoVel.Core.Visualization
{
    /// <summary>
    /// Label count may differ from colour count; a continuous legend has one more label than
    /// colours.
    /// </summary>
    public interface ILegend
    {
        Color[] Colors { get; }
        string[] Labels { get; }
    }
}
