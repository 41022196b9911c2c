/*
 * Builds a path with the current local time, formatted by the given pattern, inserted between the
 * file name and its extension, keeping the directory.
 */
namespace SelreLin.Lib.Extensions;

public static class FileExtensions
{
    public static string InsertTimestamp(this string fileName, string format = "_yyyy-MM-dd_HH-mm-ss")
    {
        var newFileName = Path.GetFileNameWithoutExtension(fileName) + DateTime.Now.ToString(format) + Path.GetExtension(fileName);
        return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, newFileName);
    }
}
