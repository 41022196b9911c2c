/*
 * Starts a DiscoveryServer on loopback that announces two services, searches for one service type,
 * and checks the port and data found.
 */
using System.Net;
using System.Net.Sockets;
using SelreLin.Discovery;

namespace SelreLin.Tests.Net;

public class DiscoveryTests
{
    [Fact]
    public async Task Search_FindsTheAnnouncedServiceOfItsType()
    {
        var port = FreeUdpPort();
        // The services are given as a callback that builds the list.
        var server = new DiscoveryServer(() =>
        [
            new ResponseService(8080, "selrelin:web", 1, null),
            new ResponseService(8001, "selrelin:judge-tcp", 1, "{\"Name\":\"Hill 1\"}")
        ], port, IPAddress.Loopback);
        await server.StartAsync();
        try
        {
            var found = await new ServiceSearchHelper(port).Search("selrelin:judge-tcp", IPAddress.Loopback, x => x.Data);

            Assert.NotNull(found);
            Assert.Equal(8001, found.Port);
            Assert.Equal("{\"Name\":\"Hill 1\"}", found.Data);
            // The address text starts with address:port, followed by further parts after a space.
            Assert.Equal("127.0.0.1:8001", found.GetAddressAndHostname(null, null).Split(' ')[0]);
        }
        finally
        {
            await server.StopAsync();
        }
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free UDP port, which is read and then released.
    /// </summary>
    private static int FreeUdpPort()
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }
}
