/*
 * Named color constants shared by the geometry code. The first three are given as 0–255 channels
 * through ColorHDR.FromRGBA. The rest are built directly from 0–1 float components with alpha
 * last, so Clear is the only fully transparent one.
 */
namespace AlnoVel.Geometry
{
    public static class Colors
    {
        public static readonly ColorHDR AlnoVel = ColorHDR.FromRGBA(43, 124, 133, 255);
        public static readonly ColorHDR Buildings = ColorHDR.FromRGBA(220, 220, 220, 255);
        public static readonly ColorHDR Vegetation = ColorHDR.FromRGBA(000, 220, 000, 255);


        public static readonly ColorHDR Red = new ColorHDR(1, 0, 0, 1);
        public static readonly ColorHDR Green = new ColorHDR(0, 1, 0, 1);
        public static readonly ColorHDR Blue = new ColorHDR(0, 0, 1, 1);
        public static readonly ColorHDR White = new ColorHDR(1, 1, 1, 1);
        public static readonly ColorHDR Black = new ColorHDR(0, 0, 0, 1);
        /// <summary>
        /// Yellow's green and blue channels are written as fractions of 255 rather than as round
        /// 0–1 values.
        /// </summary>
        public static readonly ColorHDR Yellow = new ColorHDR(1, (235.0f / 255.0f), (004.0f / 255.0f), 1);
        public static readonly ColorHDR Cyan = new ColorHDR(0, 1, 1, 1);
        public static readonly ColorHDR Magenta = new ColorHDR(1, 0, 1, 1);
        public static readonly ColorHDR Gray = new ColorHDR(0.5f, 0.5f, 0.5f, 1);
        public static readonly ColorHDR LiteGray = new ColorHDR(0.75f, 0.75f, 0.75f, 1);
        public static readonly ColorHDR Clear = new ColorHDR(0, 0, 0, 0);
    }
}
