using System.Diagnostics;

namespace SelreLin.Lib;

public static class ProcessUtil
{
    /// <summary>Opens a file, folder or URL with the program the system has for it.</summary>
    public static void Open(string path)
    {
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
    }
}
