using System;
using System.Globalization;
using System.IO.Ports;
using SelreLin.Net.Communication;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class IccServer : ReceiverServer
{
    private string _unit = null!;

    public SerialClient Client { get; private set; } = null!;

    public IccServer(IServerHandler handler, string port, int baudRate, string unit) : base(handler)
    {
        if (Running)
            return;

        _unit = unit;

        Client = new SerialClient(new SerialPort(port, baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 1_000, WriteTimeout = 1_000 });
        new ControlMessageHandler(Client, '\u0004', '\u0001').Received += MessageHandler_Received;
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
        ServerLogging.Write("speed-icc.log", e.Data + "\n");
        try
        {
            ParseData(e.Data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Handle icc data");
        }
    }

    private void ParseData(string data)
    {
        var speedData = data.Split('\u0002');
        if (speedData.Length < 2)
            return;

        var texts = speedData[1].Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (texts.Length > 1 && decimal.TryParse(texts[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var speed) && speed > 0)
        {
            // Converts to km/h: 25 m/s gives 90 and 50 mph gives 80.4672; "kph" and any
            // unrecognised unit pass the value through unchanged.
            var speedKph = _unit switch
            {
                "kph" => speed,
                "m/s" => speed * 3.6m,
                "mph" => speed * 1.609344m,
                _ => speed
            };

            OnReceived(new SpeedDataEventArgs(speedKph));
        }
    }
}
