using System.Net;
using System.Net.Sockets;
using System.Text;
using SelreLin.Servers;
using SelreLin.Servers.Types;

namespace SelreLin.Tests.Servers;

public class SpeedServerTests
{
    [Fact]
    public async Task Hego_SpeedMessage_BecomesRoundedSpeedOfMappedHill()
    {
        int port;
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;

        var handler = new TestHandler();
        var server = new HegoServer(handler, port, [5, 9]);
        try
        {
            using var sender = new UdpClient();
            var data = Encoding.UTF8.GetBytes("<Data Name=\"SPEED2\">91.46</Data>\r\n");
            await sender.SendAsync(data, new IPEndPoint(IPAddress.Loopback, port));

            var speed = handler.Next<SpeedDataEventArgs>();
            Assert.Equal(91.5m, speed.Speed);
            Assert.Equal(9, speed.HillId);
        }
        finally
        {
            await server.StopAsync();
        }
        Assert.False(server.Running);
    }

    private static async Task<SpeedDataEventArgs> ReceiveOverTcp(Func<TestHandler, int, ReceiverServer> create, string message)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var handler = new TestHandler();
        var server = create(handler, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var device = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            await device.GetStream().WriteAsync(Encoding.ASCII.GetBytes(message));
            return handler.Next<SpeedDataEventArgs>();
        }
        finally
        {
            await server.StopAsync();
            listener.Stop();
        }
    }

    [Fact]
    public async Task Plc_SpeedCommand_BecomesSpeed()
    {
        var speed = await ReceiveOverTcp((h, port) => PlcServer.CreateTcpClient(h, "127.0.0.1", port), "A92.4\r\n");
        Assert.Equal(92.4m, speed.Speed);
        Assert.NotNull(speed.Time);
    }

    [Fact]
    public async Task SwissTiming_SpeedInTenths_BecomesSpeed()
    {
        var speed = await ReceiveOverTcp((h, port) => SwissTimingServer.CreateTcp(h, "127.0.0.1", port), "I 0924\r");
        Assert.Equal(92.4m, speed.Speed);
    }
}
