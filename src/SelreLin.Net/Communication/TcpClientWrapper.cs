/*
 * Each Start runs one background loop. The loop connects, forwards every chunk it reads as Latin-1
 * text through DataReceived and, with reconnect, waits two seconds and tries again until Stop
 * cancels its token. Send writes to whichever connection is current.
 */
using System.Net.Sockets;
using System.Text;
using Serilog;

namespace SelreLin.Net.Communication;

/// <summary>
/// TCP client transport; connects in the background and, with reconnect, connects again after a lost connection.
/// </summary>
public class TcpClientWrapper(string host, int port, bool reconnect) : IClient
{
    private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(2);
    private CancellationTokenSource? _cts;
    private TcpClient? _client;

    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    public void Start()
    {
        // Stopping first ends any earlier loop, so only one loop runs at a time.
        Stop();
        _cts = new CancellationTokenSource();
        _ = RunAsync(_cts.Token);
    }

    public void Stop()
    {
        _cts?.Cancel();
        _cts = null;
        // Disposing the current connection ends its pending read.
        _client?.Dispose();
    }

    public void Send(string data)
    {
        var stream = _client?.GetStream() ?? throw new InvalidOperationException("Not connected");
        stream.Write(Encoding.Latin1.GetBytes(data));
    }

    private async Task RunAsync(CancellationToken token)
    {
        do
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(host, port, token);
                _client = client;
                await ReadAsync(client.GetStream(), data => DataReceived?.Invoke(this, new DataReceivedEventArgs(data)), token);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                Log.Warning(ex, "TCP client {Host}:{Port}", host, port);
            }
            catch
            {
                return;
            }
            finally
            {
                _client = null;
            }

            if (reconnect)
                await Task.Delay(ReconnectDelay, token).ContinueWith(_ => { });
        } while (reconnect && !token.IsCancellationRequested);
    }

    internal static async Task ReadAsync(Stream stream, Action<string> received, CancellationToken token)
    {
        var buffer = new byte[4096];
        int count;
        // A read of zero bytes means the peer closed the connection, which ends this connection's
        // loop.
        while ((count = await stream.ReadAsync(buffer, token)) > 0)
            received(Encoding.Latin1.GetString(buffer, 0, count));
    }
}
