/*
 * Listens on a port and keeps every accepted connection in a shared list guarded by a lock. Each
 * connection gets its own read loop, which raises DataReceived with Latin-1 text and removes and
 * disposes the connection when the peer closes or fails. Send writes the same bytes to every
 * connection; Stop cancels the token, stops the listener and disposes all connections.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Serilog;

namespace SelreLin.Net.Communication;

/// <summary>
/// TCP listener transport: receives from every connected peer and sends to all of them.
/// </summary>
public class TcpServerClient(int port, IPAddress? address = null) : IClient
{
    private readonly List<TcpClient> _clients = [];
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;

    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    public void Start()
    {
        Stop();
        _cts = new CancellationTokenSource();
        // With no address given, it listens on all interfaces.
        _listener = new TcpListener(address ?? IPAddress.Any, port);
        _listener.Start();
        _ = AcceptAsync(_listener, _cts.Token);
    }

    public void Stop()
    {
        _cts?.Cancel();
        _cts = null;
        _listener?.Stop();
        _listener = null;
        lock (_clients)
        {
            foreach (var client in _clients)
                client.Dispose();
            _clients.Clear();
        }
    }

    public void Send(string data)
    {
        var bytes = Encoding.Latin1.GetBytes(data);
        lock (_clients)
        {
            foreach (var client in _clients)
            {
                // A failing peer is logged and skipped, so the others still receive the data.
                try
                {
                    client.GetStream().Write(bytes);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TCP server send");
                }
            }
        }
    }

    private async Task AcceptAsync(TcpListener listener, CancellationToken token)
    {
        try
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync(token);
                lock (_clients)
                    _clients.Add(client);
                // Each connection is read concurrently; the accept loop does not wait for it.
                _ = ReadAsync(client, token);
            }
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            // Only errors not caused by Stop are logged; the accept loop ends either way.
            Log.Error(ex, "TCP server accept on port {Port}", port);
        }
        catch
        {
            // stopped
        }
    }

    private async Task ReadAsync(TcpClient client, CancellationToken token)
    {
        try
        {
            await TcpClientWrapper.ReadAsync(client.GetStream(), data => DataReceived?.Invoke(this, new DataReceivedEventArgs(data)), token);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            Log.Warning(ex, "TCP server receive");
        }
        catch
        {
            // stopped
        }
        finally
        {
            // After Stop the client may already be gone from the list, in which case Remove finds
            // nothing.
            lock (_clients)
                _clients.Remove(client);
            client.Dispose();
        }
    }
}
