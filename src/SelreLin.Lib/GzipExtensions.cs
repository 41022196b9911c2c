/*
 * Gzip-compresses a string, encoded as UTF-8, or a byte array into a new byte array built in
 * memory.
 */
using System.IO.Compression;
using System.Text;

namespace SelreLin.Lib;

public static class GzipExtensions
{
    public static byte[] CompressGzip(this string value) => Encoding.UTF8.GetBytes(value).CompressGzip();

    public static byte[] CompressGzip(this byte[] value)
    {
        using var output = new MemoryStream();
        // The gzip stream is disposed before ToArray because disposing it writes the final block
        // and footer.
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            gzip.Write(value);
        return output.ToArray();
    }
}
