/*
 * Wraps an executed analysis and flattens its 512×512 Result grid into a Grasshopper data tree,
 * with one branch per row.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using AlnoVel.Core.Analysis;
using System.Drawing;

namespace AlnoVel.Grasshopper.Utility
{
  public class AnalysisResult
  {
    public DataTree<object> Data { get; internal set; }
    public BaseAnalysis Analysis { get; internal set; }
    internal string ResponseData { get; set; }
    /// <summary>
    /// Colours are read straight from the wrapped analysis, not copied.
    /// </summary>
    public System.Drawing.Color[,] ResultColors => Analysis.ResultColors;

    public static AnalysisResult FromAnalysis(BaseAnalysis analysis)
    {
      if (analysis.HasResults)
      {
        var tree = new DataTree<object>();
        // Row i goes to branch {i} with its 512 values in column order. Result must be an
        // object[,] of at least 512×512, or the cast or the indexing throws.
        for (int i = 0; i < 512; i++)
        {
          var path = new GH_Path(i);
          for (int j = 0; j < 512; j++)
          {
            var data = ((object[,])analysis.Result)[i, j];
            tree.Add(data, path);
          }
        }

        return new AnalysisResult()
        {
          Analysis = analysis,
          Data = tree
        };
      }
      else
      {
        throw new System.ArgumentException("Analysis has no results");
      }
    }
  }
}
