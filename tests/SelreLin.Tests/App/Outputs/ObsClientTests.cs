/*
 * Tests ObsClient against a local websocket server that speaks the OBS websocket protocol 5
 * handshake. ObsStandIn serves one connection: it sends Hello with a fixed challenge and salt,
 * checks the Identify reply, and closes the socket if the authentication string is wrong.
 * Otherwise it answers GetSceneList with two scenes and records every other request as a scene
 * switch. A correct password must load the scene list and let the jump trigger switch scenes,
 * while a wrong one must make ConnectAsync throw.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelreLin.App.Net;

namespace SelreLin.Tests.App.Outputs;

public class ObsClientTests
{
    /// <summary>Loopback stand-in for OBS Studio's websocket server (protocol 5): hello with an authentication challenge,
    /// identify, GetSceneList and SetCurrentProgramScene.</summary>
    private sealed class ObsStandIn : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly CancellationTokenSource _stop = new(TimeSpan.FromSeconds(20));

        public ObsStandIn(string password)
        {
            // A TcpListener on port 0 finds a free port and is stopped again, so HttpListener can
            // bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"ws://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // HttpListener takes only http prefixes; the websocket upgrade arrives as an ordinary
            // context and is accepted there.
            _listener.Prefixes.Add(Url.Replace("ws://", "http://"));
            _listener.Start();
            _ = Task.Run(() => RunAsync(password));
        }

        public string Url { get; }
        public List<string> Switched { get; } = [];

        private async Task RunAsync(string password)
        {
            var context = await _listener.GetContextAsync().WaitAsync(_stop.Token);
            using var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            // op 0 is Hello. The fixed challenge and salt let the expected answer be computed
            // here.
            await SendAsync(socket, new { op = 0, d = new { rpcVersion = 1, authentication = new { challenge = "ch", salt = "sa" } } });
            var identify = await ReceiveAsync(socket);
            // The expected string is computed in two steps. First, base64 of SHA-256 over password
            // plus salt. Then, base64 of SHA-256 over that result plus challenge. The client must
            // build the same string.
            var secret = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password + "sa")));
            if ((string?)identify["d"]!["authentication"] != Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(secret + "ch"))))
            {
                // Close status 4009 with this reason marks failed authentication. The test expects
                // the client to surface it as a WebSocketException.
                await socket.CloseAsync((WebSocketCloseStatus)4009, "Authentication failed", _stop.Token);
                return;
            }
            // op 2 is Identified, which completes the handshake.
            await SendAsync(socket, new { op = 2, d = new { negotiatedRpcVersion = 1 } });
            while (true)
            {
                var d = (await ReceiveAsync(socket))["d"]!;
                object? data = null;
                // Any request other than GetSceneList is taken as a scene switch, and its
                // sceneName is recorded.
                if ((string?)d["requestType"] == "GetSceneList")
                    data = new { scenes = new[] { new { sceneName = "Start" }, new { sceneName = "Jump" } } };
                else
                    lock (Switched)
                        Switched.Add((string)d["requestData"]!["sceneName"]!);
                // op 7 is the request response. requestType and requestId are echoed so the client
                // can match the response, and result true with code 100 marks success.
                await SendAsync(socket, new { op = 7, d = new { requestType = (string?)d["requestType"], requestId = (string?)d["requestId"], requestStatus = new { result = true, code = 100 }, responseData = data } });
            }
        }

        private Task SendAsync(WebSocket socket, object message) =>
            socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, _stop.Token);

        private async Task<JsonNode> ReceiveAsync(WebSocket socket)
        {
            var buffer = new byte[8192];
            var result = await socket.ReceiveAsync(buffer, _stop.Token);
            // Only the bytes of this one receive are parsed, so each message must fit in a single
            // 8192-byte read.
            return JsonNode.Parse(buffer.AsSpan(0, result.Count))!;
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Close();
        }
    }

    /// <summary>
    /// Flight, auto outrun and replay are turned off, leaving only the start and jump scenes in
    /// play.
    /// </summary>
    private static ObsConfig Config(string url, string password) => new()
    {
        URL = url, Password = password, StartScene = "Start", JumpScene = "Jump",
        EnableFlight = false, EnableAutoOutrun = false, EnableReplay = false,
    };

    [Fact]
    public async Task JumpTrigger_AfterAuthenticatedConnect_SwitchesToTheJumpScene()
    {
        using var obs = new ObsStandIn("pw");
        await using var client = await ObsClient.ConnectAsync(Config(obs.Url, "pw"));

        await client.JumpTriggerAsync();

        // Scenes is filled from the GetSceneList answer during connect.
        Assert.Equal(["Start", "Jump"], client.Scenes);
        Assert.Equal(["Jump"], obs.Switched);
    }

    [Fact]
    public async Task Connect_WrongPassword_Fails()
    {
        using var obs = new ObsStandIn("pw");

        await Assert.ThrowsAsync<WebSocketException>(() => ObsClient.ConnectAsync(Config(obs.Url, "wrong")));
    }
}
