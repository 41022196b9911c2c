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
}
