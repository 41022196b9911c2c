/*
 * Sends one JSON search datagram and waits up to three seconds for the first answer of the wanted
 * type, recording in Address where it came from. A new Search or a Cancel cancels the search under
 * way, which then returns null.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Serilog;

namespace SelreLin.Discovery;

/// <summary>
/// Searches a service type by broadcast (or at <c>address</c>) and returns the first answer, or null after the timeout or Cancel.
/// </summary>
public class ServiceSearchHelper(int port = DiscoveryServer.DefaultPort)
{
    private static readonly TimeSpan SearchTimeout = TimeSpan.FromSeconds(3);
    private CancellationTokenSource? _cts;

    public async Task<ServiceInfo?> Search(string type, IPAddress? address, Func<ServiceInfo, string?>? format)
    {
        Cancel();
        var cts = _cts = new CancellationTokenSource(SearchTimeout);
        // A loopback target needs a socket bound to loopback; any other search binds to any local
        // address, on a free port chosen by the system.
        var local = address != null && IPAddress.IsLoopback(address) ? IPAddress.Loopback : IPAddress.Any;
        using var udp = new UdpClient(new IPEndPoint(local, 0)) { EnableBroadcast = true };
        try
        {
            var request = JsonSerializer.SerializeToUtf8Bytes(new SearchRequest(type));
            await udp.SendAsync(request, new IPEndPoint(address ?? IPAddress.Broadcast, port), cts.Token);
            while (true)
            {
                var received = await udp.ReceiveAsync(cts.Token);
                var info = JsonSerializer.Deserialize<ServiceInfo>(received.Buffer);
                // Answers of another type, or a JSON null, are ignored and the wait goes on.
                if (info?.Type != type)
                    continue;

                info.Address = received.RemoteEndPoint.Address;
                Log.Information("Found service {Service}", info.GetAddressAndHostname(null, format));
                return info;
            }
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex) when (ex is SocketException or JsonException)
        {
            // A socket error or a malformed answer ends the search with null, rather than waiting
            // for another answer.
            Log.Warning(ex, "Search service {Type}", type);
            return null;
        }
    }

    public void Cancel() => _cts?.Cancel();
}
