/*
 * Listens for UDP datagrams on a port, decodes each as UTF-8 and reads speeds from lines holding
 * `<Data Name="SPEEDn">` elements. Receive loops on a long-running task and logs each failure
 * without leaving the loop. ParseData rounds each speed to one decimal place. ParseId turns the n
 * in SPEEDn into a zero-based index, which GetHillId maps through the hill map given to the
 * constructor.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class HegoServer : MultiHillServer
{
    private UdpClient _client = null!;

    public HegoServer(IServerHandler handler, int port, int?[] hillMap) : base(handler)
    {
        if (Running) return;

        SetHills(hillMap);

        _client = new UdpClient(port);
        new Task(Receive, TaskCreationOptions.LongRunning).Start();
        OnStarted();
    }

    public override void Stop()
    {
        if (!Running)
            return;

        _client?.Close();
        _client = null!;
        OnStopped();
    }

    private void Receive()
    {
        Running = true;

        while (Running)
        {
            try
            {
                var e = new IPEndPoint(IPAddress.Any, 0);
                var data = _client.Receive(ref e);
                var strData = Encoding.UTF8.GetString(data);
                ParseData(strData);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Handle hego data");
            }
        }
    }

    private void ParseData(string data)
    {
        var dataLines = data.Split(new[] { '\r', '\n' });
        foreach (var line in dataLines)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var speed = Regex.Match(line, "(?<=<Data Name=\"SPEED\\d\">)(.*)(?=<\\/Data>)").Value;
            // A parsed speed of 87.45 becomes 874.5, rounds away from zero to 875 and is reported
            // as 87.5.
            if (decimal.TryParse(speed, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var speedValue))
            {
                // Round speed to 1 decimal place
                speedValue = Math.Round(speedValue * 10, MidpointRounding.AwayFromZero) / 10;
                OnReceived(new SpeedDataEventArgs(speedValue, GetHillId(ParseId(line))));
            }
        }
    }

    private static int? ParseId(string value)
    {
        // For "SPEED2" the text after the five letters of SPEED, up to the quote, is "2", giving
        // index 1; a non-numeric suffix yields null.
        return int.TryParse(value[value.IndexOf("SPEED", StringComparison.Ordinal)..][5..].Split('"')[0], out var id) ? id - 1 : null;
    }
}
