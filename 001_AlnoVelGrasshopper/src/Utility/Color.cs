/*
 * Fills an array of count opaque colours with random red, green and blue values from 0 to 255,
 * using a new Random on each call.
 */
using System;
using System.Drawing;

namespace AlnoVel.Grasshopper.Utility
{
  public static class Color
  {
    public static System.Drawing.Color[] GetRandomColors(int count = 1)
    {
      var colors = new System.Drawing.Color[count];
      var random = new Random();
      for (int i = 0; i < count; i++)
      {
        colors[i] = System.Drawing.Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
      }
      return colors;
    }
  }
}
