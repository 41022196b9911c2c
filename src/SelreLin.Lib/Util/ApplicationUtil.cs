using System.Diagnostics;

namespace SelreLin.Lib.Util;

public static class ApplicationUtil
{
    public static bool IsElevated() => Environment.IsPrivilegedProcess;

    /// <summary>Starts the program again (as administrator when asked) and ends this process.</summary>
    public static void Restart(bool asAdmin)
    {
        var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = true };
        if (asAdmin && OperatingSystem.IsWindows())
            start.Verb = "runas";
        Process.Start(start)?.Dispose();
        Environment.Exit(0);
    }
}
