/*
 * Runs an HttpListener with a background accept loop that hands each request to its own task. Most
 * paths answer with one JSON document taken from the TV data provider, the last live data or the
 * start-lights manager. The /events path instead keeps the response open as a server-sent event
 * stream. Each stream client owns an unbounded channel registered in a shared dictionary. Live
 * data changes, start-lights broadcasts and TV messages are formatted as events and written into
 * every registered channel. StopAsync cancels the shared token, unhooks the sources, closes the
 * listener and then waits for the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using SelreLin.Lib;
using SelreLin.Live.Types;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using Serilog;
using StartLights = SelreLin.Live.Types.StartLights;
using Tv = SelreLin.Servers.Types.Tv;

namespace SelreLin.Live;

/// <summary>Local HTTP server for the speaker page and TV graphics: JSON GET endpoints, POST /startlights, server-sent events at /events.</summary>
public class SpeakerServer : ServerBase
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and null members are left
    /// out of the output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// The constructor already starts listening, so the returned task is complete; a failure to
    /// bind the prefix throws here rather than through the task.
    /// </summary>
    public static Task<SpeakerServer> CreateAsync(ILiveDataProvider liveDataProvider, IStartLightsManager startLightsManager, ITvDataProvider tvDataProvider, ushort port, bool enableTv, string host = "*")
    {
        return Task.FromResult(new SpeakerServer(liveDataProvider, startLightsManager, tvDataProvider, port, enableTv, host));
    }

    private readonly CancellationTokenSource _cancellation = new();
    /// <summary>
    /// Used as a concurrent set of open event streams; the byte value is ignored.
    /// </summary>
    private readonly ConcurrentDictionary<Channel<string>, byte> _clients = new();
    private readonly HttpListener _listener = new();
    private readonly ILiveDataProvider _liveDataProvider;
    private readonly IStartLightsManager _startLightsManager;
    private readonly ITvDataProvider _tvDataProvider;
    private readonly LiveDataHandler _dataHandler;
    private readonly Task _task;

    private SpeakerServer(ILiveDataProvider liveDataProvider, IStartLightsManager startLightsManager, ITvDataProvider tvDataProvider, ushort port, bool enableTv, string host)
    {
        // With the default host "*", requests are accepted for any host name on the port.
        _listener.Prefixes.Add($"http://{host}:{port}/");
        _listener.Start();

        Port = port;
        EnableTv = enableTv;
        _liveDataProvider = liveDataProvider;
        _startLightsManager = startLightsManager;
        _tvDataProvider = tvDataProvider;

        // Live data changes arrive through HandleDataAsync, and the handler is disposed in
        // StopAsync.
        _dataHandler = new LiveDataHandler(HandleDataAsync, liveDataProvider);
        startLightsManager.Broadcast += StartLightsManager_Broadcast;
        // The accept loop starts only after every field is set, because request handling reads
        // them.
        _task = Task.Run(RunAsync);
        OnStarted();
    }

    public ushort Port { get; }
    public bool EnableTv { get; }

    public void HandleTvMessage(Tv.Message message)
    {
        Broadcast(Format("tv", message));
    }

    public override async Task StopAsync()
    {
        if (!Running)
        {
            return;
        }

        // Cancelling comes first, so the errors that closing the listener causes in the loop and
        // in open streams count as shutdown and are not logged as warnings.
        _cancellation.Cancel();
        _startLightsManager.Broadcast -= StartLightsManager_Broadcast;
        await _dataHandler.DisposeAsync();
        // Closing the listener makes the pending GetContextAsync throw, which lets the loop reach
        // its cancellation check and end.
        _listener.Close();
        await _task.WaitSafelyAsync();
        OnStopped();
    }

    private Task HandleDataAsync(LiveDataChangedEventArgs e)
    {
        if (e.Data is not null)
        {
            // The live payload is already JSON text, so it is sent as it is rather than serialized
            // again.
            Broadcast(FormatRaw("live", e.Data));
        }
        return Task.CompletedTask;
    }

    private void StartLightsManager_Broadcast(object? sender, StartLights.MessageEventArgs e)
    {
        Broadcast(Format("lights", e.Message));
    }

    private void Broadcast(string text)
    {
        foreach (var client in _clients.Keys)
        {
            // TryWrite on an unbounded channel does not wait, so a slow client cannot hold up the
            // sender; its events queue up instead.
            client.Writer.TryWrite(text);
        }
    }

    private static string Format(string name, object? data) => FormatRaw(name, Json(data));

    /// <summary>
    /// Carriage returns are dropped and each line gets its own data prefix, with a blank line
    /// ending the event; for example, "tv" with "a\r\nb" gives "event: tv\ndata: a\ndata: b\n\n".
    /// </summary>
    private static string FormatRaw(string name, string data) => $"event: {name}\ndata: {data.Replace("\r", "").Replace("\n", "\ndata: ")}\n\n";

    private async Task RunAsync()
    {
        while (!_cancellation.IsCancellationRequested)
        {
            try
            {
                var context = await _listener.GetContextAsync();
                // Each request runs on its own task so that a long-lived /events stream does not
                // block accepting the next request.
                _ = Task.Run(() => HandleAsync(context));
            }
            catch (Exception ex) when (!_cancellation.IsCancellationRequested)
            {
                // While the server is running, failures are logged and followed by a short pause
                // so that a lasting fault does not spin the loop; after cancellation, the bare
                // catch drops them.
                Log.Warning(ex, "Speaker server");
                await Task.Delay(100);
            }
            catch { }
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var query = request.QueryString;
        // Missing or non-numeric query values become null; for example, ?round=x gives null for
        // round.
        int? Int(string name) => int.TryParse(query[name], out var value) ? value : null;

        response.AddHeader("Cache-Control", "no-cache");
        response.AddHeader("Access-Control-Allow-Origin", "*");
        try
        {
            // Paths are matched without regard to case, so /StartList is treated as /startlist.
            var path = request.Url!.AbsolutePath.ToLowerInvariant();
            if (path == "/events")
            {
                await StreamEventsAsync(response);
                return;
            }

            // An unknown path, or /startlights with a method other than POST, yields null and so a
            // 404; /live before any data answers the JSON literal null.
            string? text = path switch
            {
                "/information" => Json(_tvDataProvider.GetInformation()),
                "/startlist" => Json(_tvDataProvider.GetStartList(Int("round"), Int("class"), Int("group"))),
                "/resultlist" => Json(_tvDataProvider.GetResultList(Int("round"), Int("class"))),
                "/athlete" => Json(_tvDataProvider.GetAthlete(Int("id"), Int("round"))),
                "/teamstartlist" => Json(_tvDataProvider.GetTeamStartList(Int("round"), Int("class"), Int("group"))),
                "/teamresultlist" => Json(_tvDataProvider.GetTeamResultList(Int("round"), Int("class"))),
                "/live" => _liveDataProvider.GetLastData()?.Data ?? "null",
                "/startlights" when request.HttpMethod == "POST" => Json(_startLightsManager.HandleMessage(
                    await JsonSerializer.DeserializeAsync<StartLights.RequestMessage>(request.InputStream, JsonOptions) ?? new())),
                _ => null
            };

            if (text is null)
            {
                response.StatusCode = 404;
                return;
            }

            response.ContentType = "application/json; charset=utf-8";
            await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(text));
        }
        catch (Exception ex)
        {
            // Once shutdown has begun, failures come from the closing listener, so they are not
            // logged and the status is left as it is.
            if (!_cancellation.IsCancellationRequested)
            {
                Log.Verbose(ex, "Speaker server request");
                response.StatusCode = 500;
            }
        }
        finally
        {
            // Closing can itself throw when the client is gone or the listener is closed, so it
            // has its own guard.
            try
            {
                response.Close();
            }
            catch { }
        }
    }

    private static string Json(object? data) => JsonSerializer.Serialize(data, JsonOptions);

    private async Task StreamEventsAsync(HttpListenerResponse response)
    {
        response.ContentType = "text/event-stream; charset=utf-8";
        // Chunked transfer lets the response stay open without a known length.
        response.SendChunked = true;

        var channel = Channel.CreateUnbounded<string>();
        // The channel is registered before the snapshot is queued, so broadcasts raised from this
        // point on are not missed.
        _clients.TryAdd(channel, 0);
        try
        {
            // A new client first receives a full snapshot: all TV data, the start lights when they
            // are enabled, and the last live data if there is any.
            channel.Writer.TryWrite(Format("tv", _tvDataProvider.CreateAllMessage()));
            if (_startLightsManager.Enabled)
            {
                channel.Writer.TryWrite(Format("lights", _startLightsManager.CreateAllMessage()));
            }
            if (_liveDataProvider.GetLastData()?.Data is { } data)
            {
                channel.Writer.TryWrite(FormatRaw("live", data));
            }

            // This loop ends only through cancellation or a failed write, such as a disconnected
            // client; both end in the catch.
            await foreach (var text in channel.Reader.ReadAllAsync(_cancellation.Token))
            {
                await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(text), _cancellation.Token);
                await response.OutputStream.FlushAsync(_cancellation.Token);
            }
        }
        catch (Exception ex)
        {
            Log.Verbose(ex, "Speaker server events");
        }
        finally
        {
            // Removing the channel stops broadcasts to this client; the response itself is closed
            // in the finally block of HandleAsync.
            _clients.TryRemove(channel, out _);
        }
    }
}
