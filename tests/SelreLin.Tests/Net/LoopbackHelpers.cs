using System.Net;
using System.Net.Sockets;
using System.Text;
using SelreLin.Net.Communication;

namespace SelreLin.Tests.Net;

/// <summary>Transport double: what the test feeds comes out as received data; what is sent is recorded.</summary>
public class FakeClient : IClient
{
    public event EventHandler<DataReceivedEventArgs>? DataReceived;
    public List<string> Sent { get; } = [];
    public bool Started { get; private set; }
    public void Start() => Started = true;
    public void Stop() => Started = false;
    /// <summary>
    /// Locked because sends may come from several threads.
    /// </summary>
    public void Send(string data) { lock (Sent) Sent.Add(data); }
    /// <summary>
    /// Raises DataReceived on the calling thread, so handlers have run when Feed returns.
    /// </summary>
    public void Feed(string data) => DataReceived?.Invoke(this, new DataReceivedEventArgs(data));
}

/// <summary>HTTP stand-in on 127.0.0.1 answering through a handler.</summary>
public sealed class LoopbackHttp : IDisposable
{
    private readonly HttpListener _listener = new();

    public LoopbackHttp(Func<HttpListenerRequest, (int Status, string Body)> handler)
    {
        Address = $"http://127.0.0.1:{FreeTcpPort()}/";
        _listener.Prefixes.Add(Address);
        _listener.Start();
        // Answers one request at a time until the listener is closed. GetContextAsync then throws
        // and the loop ends.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                // Locked because this loop runs on a pool thread while the test reads Requests.
                lock (Requests) Requests.Add(context.Request);
                var (status, body) = handler(context.Request);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }

    public string Address { get; }
    public List<HttpListenerRequest> Requests { get; } = [];

    public void Dispose() => _listener.Close();

    public static int FreeTcpPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Polls every 20 ms until value returns non-null. Only the delays count toward the timeout,
    /// not time spent in value().
    /// </summary>
    public static async Task<T> WaitFor<T>(Func<T?> value, int timeoutMs = 5000) where T : class
    {
        for (var waited = 0; waited < timeoutMs; waited += 20)
        {
            if (value() is { } result) return result;
            await Task.Delay(20);
        }
        throw new TimeoutException();
    }
}
