/*
 * Builds count opaque colors, each RGB channel drawn from 0 to 255 by a new Random per call; count
 * defaults to one.
 */
using System.Drawing;
using System;


namespace AlnoVel.RhinoShared
{
    public static class Color
    {
        public static System.Drawing.Color[] GetRandomColors(int count = 1)
        {
            System.Drawing.Color[] colors = new System.Drawing.Color[count];
            var rnd = new Random();

            for (int i = 0; i < count; i++)
            {
                colors[i] = System.Drawing.Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256));
            }
            return colors;
        }
    }
}
