/*
 * Keeps a TCP connection to the configured host on a background loop, which reconnects one second
 * after each drop. Callers queue resolvers, and the loop writes each message as one JSON line.
 * Messages with an id are registered as pending, and id-less ones are completed as OK at once. A
 * reader task matches incoming lines to pending resolvers by id. When the reader ends, it cancels
 * the connection token, which stops the writer; then every still-pending resolver is failed and a
 * reconnect follows.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using Nito.AsyncEx;
using SelreLin.Lib;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.App.ImportExport.Ewoxx;

/// <summary>Queued sender to Ewoxx over TCP: one JSON object {"EXM":…} per line each way, responses matched by MessageID.</summary>
public class EwoxxSender
{
    /// <summary>
    /// Limits both the connect attempt and how long SendAsync waits for a response.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private static readonly JsonSerializerOptions Options = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private readonly EwoxxConfig _config;
    private readonly CancellationTokenSource _cancellation = new();
    private readonly AsyncProducerConsumerQueue<ExmResolver> _queue = new();
    private readonly ConcurrentDictionary<string, ExmResolver> _pending = new();
    private readonly Task _task;
    private bool _connected;

    public EwoxxSender(EwoxxConfig config)
    {
        _config = config;
        _task = Task.Run(RunAsync);
    }

    public event EventHandler? ConnectedChanged;

    public bool Connected
    {
        get => _connected;
        private set
        {
            if (_connected == value)
                return;
            _connected = value;
            ConnectedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Post(ExmResolver resolver) => _queue.Enqueue(resolver);

    public Task<ExmResponse> SendAsync(ExmResolver resolver)
    {
        Post(resolver);
        // The timeout only ends this wait; the resolver stays queued or pending and can still
        // complete later.
        return resolver.Response.WaitAsync(Timeout);
    }

    public async Task StopAsync()
    {
        _cancellation.Cancel();
        await _task.WaitSafelyAsync();
    }

    private async Task RunAsync()
    {
        while (!_cancellation.IsCancellationRequested)
        {
            // A per-connection token linked to the stop token, so the reader can end one
            // connection without stopping the sender.
            using var connection = CancellationTokenSource.CreateLinkedTokenSource(_cancellation.Token);
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(_config.Host, _config.Port, connection.Token).AsTask().WaitAsync(Timeout, connection.Token);
                Connected = true;
                var stream = client.GetStream();
                var reading = ReadAsync(new StreamReader(stream), connection);
                await using var writer = new StreamWriter(stream) { AutoFlush = true };
                while (true)
                {
                    var resolver = await _queue.DequeueAsync(connection.Token);
                    // Registered before writing, so that a quick response is already found by the
                    // reader.
                    if (resolver.Message.MessageId is { } id)
                        _pending[id] = resolver;
                    var json = JsonSerializer.Serialize(new ExmMessageWrapper { EXM = resolver.Message }, Options);
                    if (_config.Logging)
                        Log.Information("Ewoxx send {Json}", json);
                    await writer.WriteLineAsync(json.AsMemory(), connection.Token);
                    if (resolver.Message.MessageId is null)
                        Complete(resolver, r => r.SetResponse(new ExmResponse { IsOk = true }));
                }
            }
            catch (Exception e) when (!_cancellation.IsCancellationRequested)
            {
                // Failures are logged only while running; once StopAsync has cancelled, the second
                // catch swallows them.
                Log.Warning(e, "Ewoxx connection");
            }
            catch (Exception)
            {
            }
            Connected = false;
            // Responses can no longer arrive on this connection, so each pending resolver is
            // failed with ConnectionFailedException and resolved.
            foreach (var resolver in _pending.Values)
                Complete(resolver, r => r.SetError(new ConnectionFailedException("Ewoxx connection closed")));
            _pending.Clear();
            await Task.Delay(1000, _cancellation.Token).WaitSafelyAsync();
        }
    }

    private async Task ReadAsync(StreamReader reader, CancellationTokenSource connection)
    {
        try
        {
            while (await reader.ReadLineAsync(connection.Token) is { } line)
            {
                if (_config.Logging)
                    Log.Information("Ewoxx receive {Json}", line);
                var response = JsonSerializer.Deserialize<ExmResponseWrapper>(line, Options)?.EXM;
                // Lines that deserialize to null or carry no known message id are ignored.
                if (response?.MessageID is { } id && _pending.TryRemove(id, out var resolver))
                    Complete(resolver, r => r.SetResponse(response));
            }
        }
        catch (Exception e) when (!connection.IsCancellationRequested)
        {
            Log.Warning(e, "Ewoxx receive");
        }
        // Whether the stream ended or reading failed, cancelling here stops the writer loop and
        // leads to a reconnect.
        connection.Cancel();
    }

    private static void Complete(ExmResolver resolver, Action<ExmResolver> set)
    {
        set(resolver);
        // The outcome is set first, so Resolve sees a finished task and reports its error or
        // success.
        resolver.Resolve();
    }
}
