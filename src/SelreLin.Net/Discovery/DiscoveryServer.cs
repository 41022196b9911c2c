/*
 * Listens for UDP search datagrams and answers the sender with one JSON datagram per service whose
 * Type equals the requested type, adding this machine's host name. The services callback is called
 * on each request, so the answers follow the services current at that moment. StartAsync restarts
 * the listener, and StopAsync waits for the receive loop to end.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Serilog;

namespace SelreLin.Discovery;

/// <summary>
/// Answers LAN searches (UDP, JSON <c>{"Search": type}</c>) with one <see cref="ServiceInfo"/> datagram per running service of that type.
/// </summary>
public class DiscoveryServer(Func<List<ResponseService>> services, int port = DiscoveryServer.DefaultPort, IPAddress? address = null)
{
    public const int DefaultPort = 47474;

    private UdpClient? _udp;
    private CancellationTokenSource? _cts;
    private Task? _loop;

    /// <summary>
    /// Starts without waiting for the result; a bind failure is only logged.
    /// </summary>
    public void StartInitial() => _ = StartAsync();

    public async Task StartAsync()
    {
        await StopAsync();
        try
        {
            _udp = new UdpClient(new IPEndPoint(address ?? IPAddress.Any, port));
            _cts = new CancellationTokenSource();
            _loop = ReceiveAsync(_udp, _cts.Token);
        }
        catch (SocketException ex)
        {
            // A port that cannot be bound leaves the server stopped, with only a log entry.
            Log.Error(ex, "Start discovery server on port {Port}", port);
        }
    }

    public async Task StopAsync()
    {
        _cts?.Cancel();
        _udp?.Dispose();
        if (_loop != null)
            await _loop;

        _udp = null;
        _cts = null;
        _loop = null;
    }

    private async Task ReceiveAsync(UdpClient udp, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var received = await udp.ReceiveAsync(token);
                // An unparsable datagram throws, is logged below, and the loop goes on with the
                // next datagram.
                var search = JsonSerializer.Deserialize<SearchRequest>(received.Buffer)?.Search;
                foreach (var service in services().Where(x => x.Type == search))
                {
                    var info = new ServiceInfo(service.Port, service.Type, service.Version, service.Data, Dns.GetHostName());
                    await udp.SendAsync(JsonSerializer.SerializeToUtf8Bytes(info), received.RemoteEndPoint, token);
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Discovery request");
            }
        }
    }
}
