/*
 * Reads speed values from a PLC over a TCP client, a TCP listener or a serial port, chosen by one
 * of the factory methods. The constructor starts the connection at once, and each message is
 * appended to speed-plc.log before it is parsed. Tokens beginning with 'A' become speed events;
 * failures are logged instead of thrown.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using SelreLin.Net.Communication;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class PlcServer : ReceiverServer
{
    public IClient? Client { get; private set; }

    public static PlcServer CreateTcpClient(IServerHandler handler, string hostname, int port)
    {
        return new PlcServer(handler, new TcpClientWrapper(hostname, port, true));
    }

    public static PlcServer CreateTcpServer(IServerHandler handler, int port)
    {
        return new PlcServer(handler, new TcpServerClient(port));
    }

    public static PlcServer CreateSerial(IServerHandler handler, string port, int baudRate)
    {
        // The serial link is set to 8 data bits, no parity and one stop bit, with one-second
        // timeouts.
        return new PlcServer(handler, new SerialClient(new(port, baudRate, Parity.None, 8, StopBits.One)
                               {
                                   ReadTimeout = 1000,
                                   WriteTimeout = 1000
                               }));
    }

    protected PlcServer(IServerHandler serverHandler, IClient client) : base(serverHandler)
    {
        Client = client;
        var handler = new ControlMessageHandler(client);
        handler.Received += MessageHandler_Received;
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
        ServerLogging.Write("speed-plc.log", e.Data + "\n");
        try
        {
            HandleMessage(e.Data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "PLC server receive");
        }
    }

    /// <summary>
    /// Split with an empty separator list splits on whitespace, so one message may hold several
    /// tokens. Each token is a command letter followed by data: "A92.5" raises a speed of 92.5, and
    /// other letters are ignored.
    /// </summary>
    protected virtual void HandleMessage(string message)
    {
        var messages = message.Split(Array.Empty<char>());
        foreach (var m in messages)
        {
            var cmd = m[0];
            var data = m.Substring(1);
            if (cmd == 'A')
            {
                var speed = decimal.Parse(data, CultureInfo.InvariantCulture);
                OnReceived(new SpeedDataEventArgs(true, speed));
            }
        }
    }
}
