/*
 * Base for clients that fetch text with HTTP GET. Get limits each request by its own timeout,
 * linked to the shared token that Stop cancels, and returns the body with a success flag rather
 * than throwing on an error status. The IClient DataReceived event is never raised, and Send is
 * not supported.
 */
namespace SelreLin.Net.Communication;

/// <summary>
/// Client of a web service that is polled; Stop cancels the requests under way.
/// </summary>
public abstract class HttpPollClient : IClient
{
    private CancellationTokenSource _cts = new();

    protected HttpPollClient(string host)
    {
        Host = host;
        // The HttpClient timeout is infinite, so only the per-call token limits a request.
        Http = new HttpClient { BaseAddress = new Uri(SelreLin.Lib.Net.GetHttpAddress(host)), Timeout = Timeout.InfiniteTimeSpan };
    }

    public string Host { get; }

    protected HttpClient Http { get; }

    event EventHandler<DataReceivedEventArgs>? IClient.DataReceived { add { } remove { } }

    /// <summary>
    /// Only a cancelled token source is replaced, so after Stop new requests can run again.
    /// </summary>
    public void Start()
    {
        if (_cts.IsCancellationRequested)
            _cts = new CancellationTokenSource();
    }

    public void Stop() => _cts.Cancel();

    public void Send(string data) => throw new NotSupportedException();

    protected string Get(string uri, TimeSpan timeout, Action<HttpRequestMessage>? prepare, out bool success)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        cts.CancelAfter(timeout);
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        prepare?.Invoke(request);
        using var response = Http.Send(request, cts.Token);
        using var reader = new StreamReader(response.Content.ReadAsStream(cts.Token));
        success = response.IsSuccessStatusCode;
        return reader.ReadToEnd();
    }
}
