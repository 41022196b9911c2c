/*
 * Runs netsh to add or delete inbound allow rules for the running executable and reports success
 * by netsh's exit code. It returns false on other systems, without a process path, or when netsh
 * cannot be started.
 */
using System.Diagnostics;
using Serilog;

namespace SelreLin.Net;

/// <summary>
/// Inbound rules for this program in the Windows firewall, through netsh. Elsewhere (or without rights) it reports failure.
/// </summary>
public static class FirewallService
{
    public static bool AddProgramRule(string name)
    {
        var program = Environment.ProcessPath;
        if (program == null)
            return false;

        // The show command succeeds when a rule of that name already exists, so a rule is added
        // only if none does.
        return Netsh($"advfirewall firewall show rule name=\"{name}\"")
            || Netsh($"advfirewall firewall add rule name=\"{name}\" dir=in action=allow program=\"{program}\" enable=yes profile=any");
    }

    public static bool DeleteProgramRules(string name) => Netsh($"advfirewall firewall delete rule name=\"{name}\"");

    private static bool Netsh(string arguments)
    {
        if (!OperatingSystem.IsWindows())
        {
            Log.Information("No Windows firewall here, skipped: netsh {Arguments}", arguments);
            return false;
        }

        try
        {
            using var process = Process.Start(new ProcessStartInfo("netsh", arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            })!;
            // Reading the output to its end before waiting keeps netsh from blocking on a full
            // output pipe.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "netsh {Arguments}", arguments);
            return false;
        }
    }
}
