/*
 * Runs a proxy executable from the application folder as a child process and turns the speed lines
 * it writes to standard output into SpeedDataEventArgs. Standard error text is collected in _error
 * during a half-second wait after the start, so a proxy that reports an error at startup makes the
 * constructor throw. Stop asks the proxy to quit with an empty input line. An unexpected exit of
 * the process triggers Stop through Process_Exited.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class DaldemexTimyServer : ReceiverServer
{
    private static readonly string ExecutablePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelreLin.DaldemexTimyProxy.exe");

    private Process _process = null!;
    /// <summary>
    /// Set before the process is shut down, so the Exited event raised by that shutdown does not
    /// call Stop a second time.
    /// </summary>
    private bool _stopped;
    private string _error = "";

    public DaldemexTimyServer(IServerHandler handler) : base(handler)
    {
        if (Running)
            return;

        _stopped = false;
        _error = "";
        var info = new ProcessStartInfo
        {
            FileName = ExecutablePath,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        };

        OnStarted();

        _process = Process.Start(info) ?? throw new InvalidOperationException();
        _process.EnableRaisingEvents = true;
        _process.Exited += Process_Exited;
        _process.OutputDataReceived += Process_OutputDataReceived;
        _process.ErrorDataReceived += Process_ErrorDataReceived;
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // Wait for output
        Thread.Sleep(500);

        // Any standard error line received within the 500 ms wait counts as a failed start; error
        // lines that arrive later are only logged.
        if (_error != "")
            throw new Exception(_error);
    }

    private void Process_Exited(object? sender, EventArgs e)
    {
        if (!_stopped) Stop();
    }

    public override void Stop()
    {
        if (!Running)
            return;

        _stopped = true;

        if (_process != null)
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine();
                // An empty line on standard input is the quit request; if the process has not
                // exited within one second, it is killed.
                if (!_process.WaitForExit(1000)) _process.Kill();
            }

            _process = null!;
        }

        OnStopped();
    }

    private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        ServerLogging.Write("speed-timy.log", e.Data + "\n");
        try
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
                ParseData(e.Data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Handle timy data");
        }
    }

    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data)) return;
        _error += e.Data;
        Log.Error("Timy error {Error}", e.Data);
    }

    private void ParseData(string data)
    {
        if (!data.Contains("kmh"))
            return;

        // The speed is the third space-separated token of a line containing "kmh", so "A B 85.32
        // kmh" yields 85.32; a line with fewer than three tokens throws, and
        // Process_OutputDataReceived logs it.
        var parts = data.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var valueStr = parts[2].Trim();

        if (decimal.TryParse(valueStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var speed))
            OnReceived(new SpeedDataEventArgs(speed));
    }
}
