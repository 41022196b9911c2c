/*
 * Speaks the obs-websocket 5 protocol over one ClientWebSocket. ConnectAsync does the handshake
 * itself: it reads Hello (op 0), sends Identify (op 1) and expects Identified (op 2). Only after
 * that does it start a background loop that owns all further reads. RequestAsync sends op 6 and
 * waits on an entry in the pending table, which the loop completes when the matching op 7 response
 * arrives. One shared cancellation source stops sends, waits and the loop on dispose.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelreLin.OBS;

/// <summary>Client for the obs-websocket 5 protocol: identify (with authentication), requests and their responses.</summary>
public sealed class ObsWebSocket : IAsyncDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private static readonly JsonSerializerOptions Options = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private readonly ClientWebSocket _socket = new();
    private readonly CancellationTokenSource _cancellation = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Pending requests keyed by request id; filled by RequestAsync and completed from the receive
    /// loop.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonElement>> _requests = new();
    private Task _receiving = Task.CompletedTask;

    public async Task ConnectAsync(Uri uri, string? password)
    {
        // A single 5 s budget covers the connect and both handshake reads together.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cancellation.Token);
        timeout.CancelAfter(Timeout);
        await _socket.ConnectAsync(uri, timeout.Token);

        var hello = (await ReceiveAsync(timeout.Token)).GetProperty("d");
        string? auth = null;
        // The authentication field is sent only when Hello includes a challenge; the null options
        // drop it from the JSON otherwise.
        if (hello.TryGetProperty("authentication", out var challenge))
            auth = Authentication(password ?? "", challenge.GetProperty("salt").GetString()!, challenge.GetProperty("challenge").GetString()!);
        await SendAsync(new { op = 1, d = new { rpcVersion = 1, authentication = auth } });

        if ((await ReceiveAsync(timeout.Token)).GetProperty("op").GetInt32() != 2)
            throw new InvalidOperationException("OBS did not identify the client");
        // The loop starts only after the handshake, so the handshake reads never compete with it
        // for the socket.
        _receiving = Task.Run(ReceiveLoopAsync);
    }

    public async Task<string[]> GetScenesAsync()
    {
        var data = await RequestAsync("GetSceneList");
        return data.GetProperty("scenes").EnumerateArray().Select(x => x.GetProperty("sceneName").GetString()!).ToArray();
    }

    public Task SetSceneAsync(string scene) => RequestAsync("SetCurrentProgramScene", new { sceneName = scene });

    public async Task<JsonElement> RequestAsync(string type, object? data = null)
    {
        var id = Guid.NewGuid().ToString("N");
        // Continuations run asynchronously so that TrySetResult in the receive loop does not run
        // the caller's code on the loop.
        var response = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before sending, so a response that arrives quickly still finds its entry.
        _requests[id] = response;
        try
        {
            await SendAsync(new { op = 6, d = new { requestType = type, requestId = id, requestData = data } });
            // If the loop has died, no response arrives and the request fails after the 5 s
            // timeout.
            var d = await response.Task.WaitAsync(Timeout, _cancellation.Token);
            var status = d.GetProperty("requestStatus");
            if (!status.GetProperty("result").GetBoolean())
                throw new InvalidOperationException($"OBS {type}: {(status.TryGetProperty("comment", out var c) ? c.GetString() : status.GetProperty("code").GetInt32().ToString())}");
            // Requests without responseData, such as a scene switch, return a default JsonElement.
            return d.TryGetProperty("responseData", out var result) ? result : default;
        }
        finally
        {
            // Removed on success, failure and timeout alike, so the table does not keep stale
            // entries.
            _requests.TryRemove(id, out _);
        }
    }

    public async ValueTask DisposeAsync()
    {
        _cancellation.Cancel();
        try
        {
            if (_socket.State == WebSocketState.Open)
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).WaitAsync(Timeout);
        }
        catch (Exception)
        {
        }
        // Waits for the loop to end and ignores how it ended, since cancellation makes it throw.
        await _receiving.ContinueWith(_ => { });
        _socket.Dispose();
    }

    private static string Authentication(string password, string salt, string challenge)
    {
        // Protocol scheme: base64(SHA-256(password + salt)) is the secret, and the result is
        // base64(SHA-256(secret + challenge)).
        var secret = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password + salt)));
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(secret + challenge)));
    }

    private async Task SendAsync(object message)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(message, Options);
        // ClientWebSocket allows only one send at a time, so concurrent requests are serialized
        // here.
        await _sendLock.WaitAsync(_cancellation.Token);
        try
        {
            await _socket.SendAsync(bytes, WebSocketMessageType.Text, true, _cancellation.Token);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private async Task<JsonElement> ReceiveAsync(CancellationToken token)
    {
        using var stream = new MemoryStream();
        var buffer = new byte[4096];
        WebSocketReceiveResult result;
        // Frames are collected until EndOfMessage, since one JSON message can span several
        // 4096-byte reads.
        do
        {
            result = await _socket.ReceiveAsync(buffer, token);
            if (result.MessageType == WebSocketMessageType.Close)
                throw new WebSocketException($"OBS closed the connection: {result.CloseStatus} {result.CloseStatusDescription}");
            stream.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        using var doc = JsonDocument.Parse(stream.ToArray());
        // Cloned because the document is disposed when the method returns.
        return doc.RootElement.Clone();
    }

    private async Task ReceiveLoopAsync()
    {
        while (!_cancellation.IsCancellationRequested)
        {
            var message = await ReceiveAsync(_cancellation.Token);
            // Events and other op codes are skipped; responses whose id has no entry, such as ones
            // that already timed out, are dropped.
            if (message.GetProperty("op").GetInt32() != 7)
                continue;
            var d = message.GetProperty("d");
            if (_requests.TryGetValue(d.GetProperty("requestId").GetString()!, out var response))
                response.TrySetResult(d);
        }
    }
}
