/*
 * Reads speed values from a serial device. ControlMessageHandler splits the port's incoming text
 * into messages, MessageHandler_Received logs each message to a file, and ParseData turns its
 * leading digits into a SpeedDataEventArgs raised through OnReceived.
 */
using System;
using System.IO.Ports;
using SelreLin.Net.Communication;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class DaldemexS3Server : ReceiverServer
{
    public SerialClient Client { get; private set; } = null!;

    public DaldemexS3Server(IServerHandler handler, string port) : base(handler)
    {
        if (Running)
            return;

        // The port settings are fixed at 2400 baud, no parity, seven data bits and two stop bits,
        // and reads and writes time out after one second.
        Client = new SerialClient(new SerialPort(port, 2400, Parity.None, 7, StopBits.Two) { ReadTimeout = 1_000, WriteTimeout = 1_000 });
        new ControlMessageHandler(Client, '\r').Received += MessageHandler_Received;
        Client.Start();
        OnStarted();
    }

    public override void Stop()
    {
        if (!Running)
            return;

        Client?.Stop();
        Client = null!;
        OnStopped();
    }

    private void MessageHandler_Received(object? sender, DataReceivedEventArgs e)
    {
        ServerLogging.Write("speed-daldemex.log", e.Data + "\n");
        try
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
                ParseData(e.Data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Handle daldemex data");
        }
    }

    private void ParseData(string data)
    {
        // Only the first three characters carry the speed, so "085..." yields 85; a message
        // shorter than three characters throws, and the caller logs it.
        var speedData = data[..3];
        if (string.IsNullOrWhiteSpace(speedData))
            return;

        if (int.TryParse(speedData, out var speed))
            OnReceived(new SpeedDataEventArgs(speed));
    }
}
