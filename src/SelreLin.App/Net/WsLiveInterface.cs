/*
 * Authenticates the web session, connects to the live-results Socket.IO endpoint, and then sends
 * start, finish, gzip-compressed data and deltas, and start-light messages as events. ConnectAsync
 * must succeed first. Before that and after DisconnectAsync, every send returns a completed task
 * without emitting anything. The server's resend event is raised as OnResend, and each connection
 * is raised as OnReconnect.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using SelreLin.Core.Net;
using SelreLin.Core.Properties;
using SelreLin.Lib;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;
using SelreLin.Servers.Types;
using System.Collections.Specialized;
using SocketIOClient;

namespace SelreLin.App.Net;

public class WsLiveInterface(WebSession session) : ILiveInterface
{
    private SocketIOClient.SocketIO? _socket;

    public event EventHandler? OnReconnect;
    public event EventHandler? OnResend;

    public async Task ConnectAsync(string token)
    {
        if (!await session.AuthenticateAsync(true))
        {
            throw new AuthFailedException();
        }

        // The session id and the caller's token go as query parameters, and the connection timeout
        // is five seconds.
        _socket = new SocketIOClient.SocketIO(new Uri(Properties.Settings.Default.LiveResultsUrl), new SocketIOOptions
        {
            ConnectionTimeout = TimeSpan.FromSeconds(5),
            Query = new NameValueCollection
            {
                { "session", Settings.Default.SessionId },
                { "token", token },
            },
        }, services => services.AddSystemTextJson(SerializerOptions));
        _socket.On("resend", _ => { OnResend?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; });
        // Raised whenever the socket reports a connection, including the first connect.
        _socket.OnConnected += (_, _) => OnReconnect?.Invoke(this, EventArgs.Empty);
        try
        {
            // A separate five-second wait limits the whole connect. On a timeout or any other
            // failure, the socket is disposed and cleared so Emit stays a no-op, and the error is
            // rethrown.
            await _socket.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(5));
        }
        catch
        {
            _socket?.TryDispose();
            _socket = null;
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        if (_socket is null)
        {
            return;
        }
        try
        {
            await _socket.DisconnectAsync();
        }
        finally
        {
            // Disposal and clearing run even if the disconnect throws.
            _socket?.TryDispose();
            _socket = null;
        }
    }

    public Task StartAsync()
    {
        return Emit("start");
    }

    public Task FinishAsync()
    {
        return Emit("finish");
    }

    public Task SendDeltaAsync(string delta, string hash)
    {
        // The hash and the delta are serialized with camelCase names and then gzip-compressed to
        // bytes before sending.
        var jsonMsg = JsonSerializer.SerializeToUtf8Bytes(new DeltaMessage { Hash = hash, Delta = delta }, SerializerOptions);
        var compressedJsonMsg = jsonMsg.CompressGzip();
        return Emit("delta-gz", compressedJsonMsg);
    }

    public Task UpdateDataAsync(string data)
    {
        var compressed = data.CompressGzip();
        return Emit("data-gz", compressed);
    }

    public Task SendStartLightsAsync(Message msg)
    {
        return Emit("sl", msg);
    }

    private Task Emit(string eventName, params object[] data)
    {
        // Without a socket, the event is dropped silently.
        return _socket is null ? Task.CompletedTask : _socket.EmitAsync(eventName, data);
    }

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private class DeltaMessage
    {
        public required string Hash { get; init; }
        public required string Delta { get; init; }
    }
}
