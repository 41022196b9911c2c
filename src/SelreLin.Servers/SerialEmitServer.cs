/*
 * Polls a serial emit device over eight channels from a background task. Clear first resets each
 * channel, then Poll queries each channel in turn and handles any reply lines starting with 'K'.
 * Each handled reply is acknowledged by resetting its channel. Every send waits 200 ms, so one
 * polling pass takes at least 1.6 seconds.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class SerialEmitServer : EmitServer
{
    private const int PollInterval = 200;

    public SerialPort? Port { get; private set; }

    public SerialEmitServer(IServerHandler handler, string port, int?[] hillMap) : base(handler)
    {
        if (Running) return;
        SetHills(hillMap);
        // 4800 baud, even parity, 7 data bits, two stop bits, and lines ending in a carriage
        // return.
        Port = new SerialPort(port, 4800, Parity.Even, 7, StopBits.Two)
               {
                   ReadTimeout = 1000,
                   WriteTimeout = 1000,
                   NewLine = "\r"
               };
        Port.Open();
        Port.DiscardInBuffer();
        Port.DiscardOutBuffer();
        Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        OnStarted();
    }

    public override void Stop()
    {
        if (!Running) return;
        Port?.Close();
        Port = null;
        OnStopped();
    }

    private void Run()
    {
        try
        {
            Running = true;
            Clear();
            // A failed poll pauses for one second, then polling continues until Stop sets Running
            // to false.
            while (Running)
                try
                {
                    Poll();
                }
                catch
                {
                    Thread.Sleep(1000);
                }
        }
        catch (Exception e)
        {
            Log.Error(e, "Serial emit server");
        }
    }

    private void Clear()
    {
        for (var i = 1; i <= 8; i++) Send("S" + i);
    }

    private void Poll()
    {
        for (var i = 1; i <= 8; i++)
        {
            Send("?" + i);
            while (Port.BytesToRead > 0)
            {
                var line = Port.ReadLine();
                // Only lines longer than two characters that start with 'K' are handled. The
                // channel digit follows the 'K', and HandleMessage gets the line without its first
                // and last characters: "K3ABC" passes "3AB" and is acknowledged with "S3".
                if (line.Length > 2 && line[0] == 'K')
                    try
                    {
                        var channel = line[1];
                        HandleMessage(line.Substring(1, line.Length - 2));
                        Send("S" + channel);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Handle serial emit message");
                    }
            }
        }
    }

    private void Send(string data)
    {
        Port.WriteLine(data);
        Thread.Sleep(PollInterval);
    }
}
