namespace AlnoVel.Core.Settings
{
  /// <summary>
  ///   A filter object that defines the amount of direction used in calculating
  ///   wind comfort. A total compass rose would have 16 directions, whereas
  ///   a semi-compas rose woulbe have 8.
  /// </summary>
  public enum DirectionFilter
  {
    Four = 4,
    Eight = 8,
    Sixteen = 16
  }
}
