/*
 * Gathers stateless helpers used across the core. They cover mapping numbers to bins and colours
 * over RGB tuples, converting HSL to RGB, creating bitmaps from bytes or colour grids, parsing
 * dotbim meshes, wrapping tasks for cancellation, and compressing text as gzip or as a Base64 zip.
 * Most methods stand alone. The zip encode and decode methods are a matched pair: one writes a
 * single-entry archive as Base64, and the other reads the first entry back, calling PadBase64
 * first when asked. The only shared state is the pair of frame bounds that IsAnalysisSizeValid
 * reads.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using dotbim;
using AlnoVel.Core.Analysis;
using System.Diagnostics;
using System.Collections.Generic;

namespace AlnoVel.Core.Utility
{
    public static class Helpers
    {
        /// <summary>
        /// Inclusive bounds checked by IsAnalysisSizeValid. They are public mutable statics, so
        /// assigning them changes validation for every caller in the process.
        /// </summary>
        public static double ANALYSISFRAME_MIN = 100;
        public static double ANALYSISFRAME_MAX = 512;

        /// <summary>
        /// Divides the value's offset from minValue by the bin width and truncates toward zero,
        /// then clamps, so values outside the range land in the first or last bin. Example: min 0,
        /// max 10 and 4 bins give width 2.5. Then 7 gives 2.8 → 2, 10 gives 4 → 3, and -3 gives
        /// -1.2 → -1 → 0.
        /// </summary>
        public static int Binning(double value, double minValue, double maxValue, int numBins)
        {
            double binWidth = (maxValue - minValue) / numBins;
            int binIndex = (int)((value - minValue) / binWidth);
            return Math.Max(0, Math.Min(binIndex, numBins - 1)); // clamps to [0, numBins - 1]
        }

        /// <summary>
        /// Treats the colours as evenly spaced stops across [minValue, maxValue] and blends the two
        /// stops around the value, so colors needs at least two entries. Example: range 0–10 with
        /// three stops gives two bins of width 5. Value 7 falls in bin 1 with t = (7 − 5) / 5 =
        /// 0.4, giving 60% of stop 1 and 40% of stop 2.
        /// </summary>
        public static (int R, int G, int B) LinearInterpolation(double value, double minValue, double maxValue, (int R, int G, int B)[] colors)
        {
            // Clamp value to range
            value = Math.Max(minValue, Math.Min(value, maxValue));

            int numBins = colors.Length - 1;
            double binWidth = (maxValue - minValue) / numBins;

            // Compute index and clamp it to the correct range
            int binIndex = (int)((value - minValue) / binWidth);
            // At value == maxValue the raw index equals numBins, and colors[numBins + 1] would
            // then be read. Clamping keeps it on the last bin with t = 1, which returns the final
            // stop exactly.
            binIndex = Math.Max(0, Math.Min(binIndex, numBins - 1));

            // Interpolate between current bin start and next bin end
            double binStart = minValue + binIndex * binWidth;
            double binEnd = binStart + binWidth;

            (int R, int G, int B) colorStart = (colors[binIndex].R, colors[binIndex].G, colors[binIndex].B);
            (int R, int G, int B) colorEnd = (colors[binIndex + 1].R, colors[binIndex + 1].G, colors[binIndex + 1].B);

            double t = (value - binStart) / (binEnd - binStart);
            t = Math.Max(0.0, Math.Min(1.0, t)); // Clamp interpolation factor

            // Banker's rounding: a channel landing exactly on .5 goes to the even integer, so
            // 127.5 becomes 128 and 126.5 becomes 126.
            int r = (int)Math.Round((1 - t) * colorStart.R + t * colorEnd.R, MidpointRounding.ToEven);
            int g = (int)Math.Round((1 - t) * colorStart.G + t * colorEnd.G, MidpointRounding.ToEven);
            int b = (int)Math.Round((1 - t) * colorStart.B + t * colorEnd.B, MidpointRounding.ToEven);

            return (r, g, b);
        }

        /// <summary>
        /// Resamples the colour list into numSegments evenly spaced colours. The first and last
        /// outputs match the input ends, and the rest are blended linearly. At least two input
        /// colours are needed because the stop after baseIndex is always read. Example: three
        /// colours with numSegments 5 give positions 0, 0.5, 1, 1.5 and 2.
        /// </summary>
        public static List<(int R, int G, int B)> ColorSubdivision(List<(int R, int G, int B)> colors, int numSegments)
        {
            int baseSegments = numSegments - 1;
            List<(int R, int G, int B)> subdividedColors = new();

            for (int i = 0; i < numSegments; i++)
            {
                double indexPosition = ((double)i / baseSegments) * (colors.Count - 1); // Floating-point index

                int baseIndex = (int)Math.Floor(indexPosition); // Get the lower index
                // At the last position the floor equals Count - 1. Capping it to Count - 2 keeps
                // baseIndex + 1 in range and raises fraction to 1.0, which yields the final colour
                // exactly.
                baseIndex = Math.Min(baseIndex, colors.Count - 2); // Ensure it doesn't go out of bounds

                double fraction = indexPosition - baseIndex; // Fractional part for interpolation

                // Get two surrounding colors
                var (r1, g1, b1) = colors[baseIndex];
                var (r2, g2, b2) = colors[baseIndex + 1];

                // Interpolate between two colors
                int r = (int)Math.Round((1 - fraction) * r1 + fraction * r2);
                int g = (int)Math.Round((1 - fraction) * g1 + fraction * g2);
                int b = (int)Math.Round((1 - fraction) * b1 + fraction * b2);

                subdividedColors.Add((r, g, b));
            }
            return subdividedColors;
        }

        /// <summary>
        /// Restores '=' padding dropped from Base64 text so the length becomes a multiple of four.
        /// A remainder of 1 is rejected because no byte count encodes to that length. Example: a
        /// 6-character string gets "==" and becomes 8 characters.
        /// </summary>
        public static string PadBase64(string base64)
        {
            switch (base64.Length % 4)
            {
                case 0: return base64;       // Already padded
                case 1: throw new FormatException("Invalid Base64 string.");
                case 2: return base64 + "=="; // Needs 2 padding chars
                case 3: return base64 + "=";  // Needs 1 padding char
            }
            return null; // Unreachable, but keeps the compiler happy
        }

        /// <summary>
        /// Returns a task that takes the inner task's outcome, or is cancelled as soon as the token
        /// fires, whichever comes first. The TrySet calls let the first one win and ignore the
        /// later one. Cancelling does not stop the inner task, which keeps running with its result
        /// discarded. A token that can never be cancelled gets the original task back unchanged.
        /// </summary>
        public static Task<T> AsCancellable<T>(this Task<T> task, CancellationToken token)
        {
            if (!token.CanBeCanceled) return task;
            var tcs = new TaskCompletionSource<T>();
            token.Register(() => tcs.TrySetCanceled(token));
            // ExecuteSynchronously forwards the outcome on the thread that completes the inner
            // task. CancellationToken.None ensures the forwarding continuation itself is never
            // skipped.
            task.ContinueWith(t =>
            {
                if (task.IsCanceled)
                {
                    tcs.TrySetCanceled();
                }
                else if (task.IsFaulted)
                {
                    // The inner exceptions are passed on, so awaiting the result rethrows the
                    // original exception rather than its AggregateException wrapper.
                    tcs.TrySetException(t.Exception.InnerExceptions);
                }
                else
                {
                    tcs.TrySetResult(t.Result);
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return tcs.Task;
        }

        /// <summary>
        /// Joins the per-user application data path with folderName and creates the folder.
        /// CreateDirectory does nothing when the folder already exists, so repeat calls are
        /// harmless.
        /// </summary>
        public static string GetApplicationSettingsFolder(string folderName)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var folder = Path.Combine(appData, folderName);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Reads the file version resource of the assembly containing this code, not its assembly
        /// version attribute.
        /// </summary>
        internal static string GetCoreVersion()
        {
            var assemblyLoc = Assembly.GetExecutingAssembly().Location;
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyLoc);
            return fileVersionInfo.FileVersion;
        }

        /// <summary>
        /// For a rectangular array Length is the total element count, so a 0×5 or 5×0 matrix counts
        /// as empty.
        /// </summary>
        public static bool IsNullOrEmpty(double?[,] matrix)
        {
            if (matrix == null)
            {
                return true;
            }
            if (matrix.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first row is inspected: a jagged array whose first row has values is reported
        /// non-empty whatever its later rows hold.
        /// </summary>
        public static bool IsNullOrEmpty(double?[][] matrix)
        {
            if (matrix == null)
            {
                return true;
            }
            if (matrix.Length == 0)
            {
                return true;
            }
            if (matrix[0] == null || matrix[0].Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes encoded image bytes through GDI+ and returns an independent copy that the caller
        /// must dispose. Null input gives null, and bytes that are not an image make the Bitmap
        /// constructor throw.
        /// </summary>
        public static Bitmap GetBitmap(byte[] data)
        {
            Bitmap? bitmap = null;
            if (data == null)
            {
                return null;
            }

            using (MemoryStream ImageStream = new MemoryStream(data))
            using (Bitmap source = new Bitmap(ImageStream))
            {
                // GDI+ may read from the source stream as long as that bitmap lives, so a copy that
                // does not need the stream is returned and both are disposed here.
                bitmap = new Bitmap(source);
            }
            return bitmap;
        }

        /// <summary>
        /// Renders the analysis's ResultColors grid, which must be at least 512×512, to a BMP in
        /// the temp folder named after the analysis Id and returns its path. An analysis without
        /// results gives an empty string. A repeat call for the same Id overwrites the file.
        /// </summary>
        public static string GetBitmap(BaseAnalysis analysis)
        {
            string ReturnValue;
            if (analysis.HasResults)
            {
                var gradientMap = new GradientMap(new List<string>() { "#384690", "#38AEAD", "#69AD38", "#69AD38", "#C2863E", "#F00000" }, 0.0, 10.0);
                using (Bitmap bitmap = new Bitmap(512, 512))
                {
                    for (int i = 0; i < 512; i++)
                    {
                        for (int j = 0; j < 512; j++)
                        {
                            var color = analysis.ResultColors[j, i];
                            // Entry [j, i] goes to pixel x = i, y = 511 − j, so the first index is
                            // the row counted up from the bottom of the image. Example: [0, 0]
                            // lands in the bottom-left corner.
                            bitmap.SetPixel(i, 511 - j, color);
                        }
                    }
                    string fileName = Path.Combine(Path.GetTempPath(), $"MELREZA-{analysis.Id}.bmp");
                    bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    ReturnValue = fileName;
                }
            }
            else
            {
                ReturnValue = string.Empty;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Fills a width × height bitmap with random colours and saves it under one fixed temp file
        /// name, so each call overwrites the last file. Random.Next(255) returns 0 to 254, so no
        /// channel reaches 255.
        /// </summary>
        public static string GetBitmap(int width, int height)
        {
            Random random = new Random();
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Color color = Color.FromArgb(random.Next(255), random.Next(255), random.Next(255));
                        bitmap.SetPixel(x, y, color);
                    }
                }
                string fileName = Path.Combine(Path.GetTempPath(), "bitmap.bmp");
                bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
                return fileName;
            }
        }

        /// <summary>
        /// Reads the grid with the outer index as x and the inner index as y, which is the opposite
        /// orientation to the analysis overload. Null entries become transparent. The grid must be
        /// at least 512 by 512, and the caller owns the returned bitmap.
        /// </summary>
        public static Bitmap GetBitmap(Color?[][] colorMatrix)
        {
            Bitmap bitmap = new Bitmap(512, 512);
            for (int i = 0; i < 512; i++)
            {
                for (int j = 0; j < 512; j++)
                {
                    var color = colorMatrix[i][j];
                    if (color == null)
                    {
                        color = Color.Transparent;
                    }
                    bitmap.SetPixel(i, j, color.Value);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Inclusive at both ends: with the default bounds, 100 and 512 pass and 99.9 fails.
        /// </summary>
        public static bool IsAnalysisSizeValid(double value)
        {
            return ANALYSISFRAME_MIN <= value && value <= ANALYSISFRAME_MAX;
        }

        /// <summary>
        /// Deserializes without any check: the JSON literal null gives a null mesh.
        /// </summary>
        public static Mesh LoadDotBimMeshFromString(string jsonData)
        {
            return JsonConvert.DeserializeObject<dotbim.Mesh>(jsonData);
        }

        /// <summary>
        /// Any exception ends in the catch, including the one from reading a property of a null
        /// result produced by the JSON literal null. In that case mesh is set to null and false is
        /// returned.
        /// </summary>
        public static bool TryGetDotBimMesh(string json, out Mesh mesh)
        {
            try
            {
                mesh = JsonConvert.DeserializeObject<dotbim.Mesh>(json);
                // This returned check is for when the returned object is not the exact one we want to get
                return mesh.Coordinates.Count > 0 || mesh.Indices.Count > 0;
            }
            catch
            {
                mesh = null;
                return false;
            }
        }

        /// <summary>
        /// Takes hue in degrees and saturation and lightness in percent, each clamped to 0–100, and
        /// uses the chroma c, secondary component x and offset m to pick the hue sector. Example: h
        /// 120, s 100, l 50 give c 1, x 0, m 0 and the 120–180 sector, returning (0, 255, 0).
        /// </summary>
        public static (int R, int G, int B) HSLtoRGB(double h, double s, double l)
        {
            if (double.IsNaN(h))
            {
                // NaN would fall through every sector test, so it is pinned to hue 0.
                h = 0;
            }
            h %= 360.0;
            s = Math.Max(0, Math.Min(100, s)) / 100.0;
            l = Math.Max(0, Math.Min(100, l)) / 100.0;

            double c = (1 - Math.Abs(2 * l - 1)) * s;
            double x = c * (1 - Math.Abs(((h / 60.0) % 2) - 1));
            double m = l - c / 2.0;

            double r, g, b;

            if (0 <= h && h < 60)
            {
                r = c; g = x; b = 0;
            }
            else if (60 <= h && h < 120)
            {
                r = x; g = c; b = 0;
            }
            else if (120 <= h && h < 180)
            {
                r = 0; g = c; b = x;
            }
            else if (180 <= h && h < 240)
            {
                r = 0; g = x; b = c;
            }
            else if (240 <= h && h < 300)
            {
                r = x; g = 0; b = c;
            }
            else
            {
                r = c; g = 0; b = x;
            }

            int R = (int)Math.Round((r + m) * 255);
            int G = (int)Math.Round((g + m) * 255);
            int B = (int)Math.Round((b + m) * 255);

            return (R, G, B);
        }

        public static async Task<ByteArrayContent> GZipEncode(string data, string entryName = "payload")
        {
            byte[] originalBytes = Encoding.UTF8.GetBytes(data);

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream readable after the gzip stream is disposed. That
                // disposal flushes the final block and trailer, so ToArray must come after this
                // block.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true))
                {
                    await gzipStream.WriteAsync(originalBytes, 0, originalBytes.Length);
                }

                return new ByteArrayContent(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Writes data as one UTF-8 text entry named entryName into a new zip archive and returns
        /// the whole archive as Base64. UnzipAndDecodeFromBase64 reverses this.
        /// </summary>
        public static async Task<string> ZipAndEncodeToBase64Async(string data, string entryName = "payload")
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true))
                {
                    var zipEntry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                    using (var entryStream = zipEntry.Open())
                    using (var writer = new StreamWriter(entryStream))
                    {
                        await writer.WriteAsync(data);
                    }
                }
                // The archive's central directory is written only when the archive is disposed, so
                // the bytes are taken after the inner using block. leaveOpen stops that disposal
                // from closing memoryStream.
                return Convert.ToBase64String(memoryStream.ToArray());
            }

        }

        /// <summary>
        /// Decodes Base64 into zip bytes and returns the text of the first entry, whatever its
        /// name. With addPadding, input missing its '=' characters is padded first. Otherwise
        /// FromBase64String throws FormatException on such input. An archive with no entries raises
        /// FileNotFoundException.
        /// </summary>
        public static async Task<string> UnzipAndDecodeFromBase64(string compressedData, bool addPadding = false)
        {
            string returnData = string.Empty;

            if (addPadding)
            {
                compressedData = PadBase64(compressedData);
            }

            byte[] compressedBytes = Convert.FromBase64String(compressedData);

            using (var memoryStream = new MemoryStream(compressedBytes))
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Read, true))
            {
                var firstEntry = archive.Entries.FirstOrDefault();
                if (firstEntry == null)
                    throw new FileNotFoundException("Entry does not exist!");

                memoryStream.Position = 0;
                using (var entryStream = firstEntry.Open())
                using (var reader = new StreamReader(entryStream))
                {
                    returnData = await reader.ReadToEndAsync();
                }
            }
            return returnData;
        }
    }
}
