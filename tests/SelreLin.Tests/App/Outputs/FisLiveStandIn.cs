/*
 * Runs a one-connection TCP server on a free loopback port that collects each livetiming XML
 * message and replies to it. RunAsync accepts a single client and buffers bytes until a closing
 * livetiming tag appears. It answers each complete message with the same sequence attribute, or
 * with an error element when Error is set. Tests read Messages directly or poll it with
 * WaitForAsync, and both sides lock Messages because the server task fills it. Everything is
 * cancelled after 20 seconds or on Dispose.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SelreLin.Tests.App.Outputs;

/// <summary>Loopback stand-in for the FIS live timing server: reads each &lt;livetiming&gt; message and answers it
/// with the same sequence, or with an error text when one is set.</summary>
public sealed class FisLiveStandIn : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Cancelling this token stops the accept, the reads, the writes and WaitForAsync polling. It
    /// also fires by itself after 20 seconds.
    /// </summary>
    private readonly CancellationTokenSource _stop = new(TimeSpan.FromSeconds(20));

    public FisLiveStandIn()
    {
        _listener.Start();
        _ = Task.Run(RunAsync);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string? Error { get; set; }
    public List<string> Messages { get; } = [];

    /// <summary>
    /// Polls Messages every 20 ms for the first match. Once the token is cancelled, Task.Delay
    /// throws, so a message that never arrives fails the test instead of hanging it.
    /// </summary>
    public async Task<string> WaitForAsync(Func<string, bool> match)
    {
        while (true)
        {
            lock (Messages)
                if (Messages.FirstOrDefault(match) is { } found)
                    return found;
            await Task.Delay(20, _stop.Token);
        }
    }

    private async Task RunAsync()
    {
        using var client = await _listener.AcceptTcpClientAsync(_stop.Token);
        var stream = client.GetStream();
        var received = new StringBuilder();
        var buffer = new byte[8192];
        // A read of 0 bytes means the client closed the connection, which ends the loop.
        while (await stream.ReadAsync(buffer, _stop.Token) is > 0 and var n)
        {
            received.Append(Encoding.UTF8.GetString(buffer, 0, n));
            int end;
            // One read may hold several messages or only part of one. Complete messages are
            // therefore cut from the front of the buffer while a closing tag remains.
            while ((end = received.ToString().IndexOf("</livetiming>", StringComparison.Ordinal)) >= 0)
            {
                // 13 is the length of the closing tag, so the message includes it. For example, a
                // tag found at index 40 takes characters 0 through 52.
                var message = received.ToString(0, end + 13);
                received.Remove(0, end + 13);
                lock (Messages)
                    Messages.Add(message);
                // If there is no sequence attribute, the group value is empty and the reply
                // carries an empty sequence.
                var sequence = Regex.Match(message, "sequence=\"(\\d+)\"").Groups[1].Value;
                // Error is read for each message, so setting it changes the replies that follow.
                var answer = Error is null ? $"<livetiming sequence=\"{sequence}\"></livetiming>" : $"<livetiming><error>{Error}</error></livetiming>";
                await stream.WriteAsync(Encoding.UTF8.GetBytes(answer), _stop.Token);
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}
