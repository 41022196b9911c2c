/*
 * Reads speed readings from a Swiss Timing device over TCP or serial. Only messages starting with
 * 'I' are used, and their number, given in tenths, is raised as a speed event. Errors while
 * handling a message are logged and do not stop the connection.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using SelreLin.Net.Communication;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class SwissTimingServer : ReceiverServer
{
    public IClient? Client { get; private set; }
    public ControlMessageHandler? MessageHandler { get; private set; }

    public static SwissTimingServer CreateTcp(IServerHandler handler, string hostname, int port)
    {
        return new SwissTimingServer(handler, new TcpClientWrapper(hostname, port, true));
    }

    public static SwissTimingServer CreateSerial(IServerHandler handler, string port, int baudRate)
    {
        var serial = new SerialClient(new(port, baudRate, Parity.None, 8, StopBits.One)
                                      {
                                          ReadTimeout = 1000,
                                          WriteTimeout = 1000
                                      });
        
        return new SwissTimingServer(handler, serial);
    }

    private SwissTimingServer(IServerHandler handler, IClient client) : base(handler)
    {
        Client = client;
        MessageHandler = new(Client);
        MessageHandler.Received += MessageHandler_Received;
        Client.Start();
        OnStarted();
    }

    public override void Stop()
    {
        if (!Running) return;
        Client?.Stop();
        Client = null;
        OnStopped();
    }

    private void MessageHandler_Received(object? sender, DataReceivedEventArgs e)
    {
        try
        {
            ParseData(e.Data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Handle swiss timing data");
        }
    }

    /// <summary>
    /// The number after 'I' is trimmed and may contain only digits and a decimal point, so "I 925"
    /// gives 92.5. Signed or otherwise malformed values are dropped without an event.
    /// </summary>
    private void ParseData(string data)
    {
        if (!data.StartsWith("I")) return;

        data = data.Substring(1).Trim();
        if (string.IsNullOrWhiteSpace(data)) return;
        if (decimal.TryParse(data, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var speed))
            OnReceived(new SpeedDataEventArgs(speed / 10));
    }
}
