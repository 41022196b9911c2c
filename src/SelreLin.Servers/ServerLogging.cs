/*
 * Appends raw data to named files in LogDirectory. It does nothing while the directory is unset or
 * empty, and write errors are logged instead of thrown.
 */
using System;
using System.IO;
using Serilog;

namespace SelreLin.Servers;

public static class ServerLogging
{
    public static string? LogDirectory { get; set; }

    public static void Write(string filename, string data)
    {
        if (string.IsNullOrEmpty(LogDirectory)) return;
        try
        {
            File.AppendAllText(Path.Combine(LogDirectory, filename), data);
        }
        catch (Exception e)
        {
            Log.Error(e, "Write log");
        }
    }
}
