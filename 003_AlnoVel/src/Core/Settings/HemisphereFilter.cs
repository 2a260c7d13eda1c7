namespace AlnoVel.Core.Settings
{
  /// <summary>
  /// Undefined is treated like South by TimeFrame.BySeason.
  /// </summary>
  public enum HemisphereFilter
  {
    Undefined = 0,
    /// <summary>
    ///  Between equator and North Pole.
    /// </summary>
    North = 1,
    /// <summary>
    ///  Between equator and South Pole.
    /// </summary>
    South = 2
  }
}
