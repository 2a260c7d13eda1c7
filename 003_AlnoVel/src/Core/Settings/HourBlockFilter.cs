using System;

namespace AlnoVel.Core.Settings
{
  /// <summary>
  /// Flag values can combine, but HoursOfTheDayMap lookups resolve only keys that are actually in
  /// the map.
  /// </summary>
  [Flags]
  public enum HourBlockFilter
  {
    Undefined = 0,
    AllHours = 1,
    Morning = 2,
    Noon = 4,
    Afternoon = 8,
    Evening = 16
  }
}
