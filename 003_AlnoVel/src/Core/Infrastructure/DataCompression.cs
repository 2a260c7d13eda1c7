using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AlnoVel.Core.Infrastructure
{
    public class DataCompression
    {
        /// <summary>
        /// Restores the "=" padding that base64url-style tokens drop. A length of 1 mod 4 can never
        /// come from whole bytes, so it is rejected, e.g. "abcde" (5 chars) throws while "abcdef"
        /// becomes "abcdef==".
        /// </summary>
        public static string PadBase64(string base64)
        {
            return (base64.Length % 4) switch
            {
                0 => base64,
                1 => throw new FormatException("Invalid Base64 string."),
                2 => base64 + "==",
                3 => base64 + "=",
                _ => throw new FormatException("Invalid Base64 string.")
            };
        }
        /// <summary>
        /// Decodes Base64 straight to UTF-8 text, with no decompression. With padding off, input
        /// whose length is not a multiple of 4 makes Convert.FromBase64String throw.
        /// </summary>
        public static string DecodeFromBase64(string base64, bool padding = false)
        {
            if (padding) // often able to omit when length % 4 == 0
            {
                base64 = PadBase64(base64);
            }
            // Decode the Base64 string to a byte array
            var bytes = Convert.FromBase64String(base64);

            // Convert the byte array to UTF-8 string

            return Encoding.UTF8.GetString(bytes);
        }
        /// <summary>
        /// Produces a Base64 ZIP holding a single entry; UnzipAndDecodeFromBase64 reads back only
        /// the first entry, so these two stay paired.
        /// </summary>
        public static async Task<string> ZipAndEncodeToBase64Async(string data, string entryName = "payload")
        {
            using var ms = new MemoryStream();
            // The archive must be disposed before ms.ToArray(), since the central directory is
            // written on dispose. leaveOpen keeps ms readable afterwards.
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            {
                var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);

                // Write the string into the entry
                using var entryStream = entry.Open();
                using var writer = new StreamWriter(entryStream);
                await writer.WriteAsync(data);
            }

            // Convert ZIP bytes to Base64 string
            var zipBytes = ms.ToArray();
            return Convert.ToBase64String(zipBytes);
        }
        /// <summary>
        /// Reads only the first entry of the archive; any other entries are ignored. An archive
        /// with no entries throws FileNotFoundException.
        /// </summary>
        public static async Task<string> UnzipAndDecodeFromBase64(string compressedData, bool addPadding = false)
        {
            string dataString = string.Empty;

            if (addPadding)
            {
                compressedData = PadBase64(compressedData);
            }

            var zipBytes = Convert.FromBase64String(compressedData);

            using var ms = new MemoryStream(zipBytes);
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Read, leaveOpen: true))
            {
                var entry = archive.Entries.FirstOrDefault() ?? throw new FileNotFoundException("Entry does not exist!");
                ms.Position = 0; // Reset stream position

                using var entryStream = entry.Open();
                using var reader = new StreamReader(entryStream);
                dataString = await reader.ReadToEndAsync();
            }
            
            return dataString;
        }
        /// <summary>
        /// Compresses UTF-8 text with GZip and returns Base64. UnGZipAndDecodeFromBase64Async is
        /// the inverse.
        /// </summary>
        public static async Task<string> GZipAndEncodeToBase64Async(string data)
        {
            var rawBytes = Encoding.UTF8.GetBytes(data);

            using var ms = new MemoryStream();
            // The GZipStream has to be disposed before ms.ToArray(), otherwise the final block and
            // trailer are missing from the bytes.
            using (var gz = new GZipStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            {
                await gz.WriteAsync(rawBytes, 0, rawBytes.Length);
            } // <-- GZipStream is fully flushed here (it's "closed"), but the MemoryStream is still open and readable.

            // Now read out of the MemoryStream (GZip stream is done writing into it)
            var gzBytes = ms.ToArray();
            return Convert.ToBase64String(gzBytes);
        }

        public static async Task<string> UnGZipAndDecodeFromBase64Async(string compressedData, bool addPadding = false)
        {
            if (addPadding)
            {
                compressedData = PadBase64(compressedData);
            }

            // Decode the Base64 string to a byte array
            var compressedBytes = Convert.FromBase64String(compressedData);

            // Create a MemoryStream from the decoded bytes
            using var ms = new MemoryStream(compressedBytes);
            // Create a GZipStream to decompress the data

            using var gz = new GZipStream(ms, CompressionMode.Decompress);
            // Read the decompressed data from the GZipStream
            using var reader = new StreamReader(gz, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
    }
}
