/*
 * Runs SpeakerServer on a free loopback port against fakes for TV, live and start-light data, and
 * talks to it over real HTTP. The first test covers request endpoints: start list, result list,
 * live data and the start-lights POST, and checks that query parameters reach the TV provider. The
 * second test passes true to CreateAsync and reads the events stream. That stream first receives
 * the current TV and light states, then each pushed TV message, light broadcast and live change.
 * After the stop, the stream must close and new requests must fail. The aliases separate two
 * Message types from different namespaces.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelreLin.Live;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;
using SelreLin.Servers.Types;
using SelreLin.Servers.Types.Tv;
using LightsMessage = SelreLin.Live.Types.StartLights.Message;
using TvMessage = SelreLin.Servers.Types.Tv.Message;

namespace SelreLin.Tests.Live;

public class SpeakerServerTests
{
    private sealed class FakeTv : ITvDataProvider
    {
        /// <summary>
        /// Each list request adds its ids, so the test can check how the query string was parsed; a
        /// missing id shows as an empty field.
        /// </summary>
        public string Calls = "";
        private static readonly RoundType Round = new() { Id = 2, Name = "Round 1", Counted = true };
        private static readonly IdNameType Class = new() { Id = 1, Name = "Men" };

        public InformationResponse? GetInformation() => null;
        public AthleteResponse? GetAthlete(int? athleteId, int? roundId) => null;
        public TeamStartListResponse? GetTeamStartList(int? roundId, int? classId, int? groupId) => null;
        public TeamResultListResponse? GetTeamResultList(int? roundId, int? classId) => null;
        /// <summary>
        /// Only the gate and light fields have values; the events test expects the null fields to
        /// be left out of the JSON.
        /// </summary>
        public TvMessage CreateAllMessage() => new() { Info = new() { Gate = 12, PointsGate = null, Wind = null, ToBeat = null, LightPhase = 0, LightTime = 0, LightCurrent = false } };

        public StartListResponse? GetStartList(int? roundId, int? classId, int? groupId)
        {
            Calls += $"start:{roundId}:{classId}:{groupId};";
            return new() { Class = Class, Round = Round, PrevRound = Round, NextRound = Round, Athletes = [new() { Id = 5, Bib = "7", Firstname = "Anna", Lastname = "Berg", Club = "SC", Team = "NOR", Status = "", PrevRank = null, PrevPoints = null, PrevDistance = null }] };
        }

        public ResultListResponse? GetResultList(int? roundId, int? classId)
        {
            Calls += $"result:{roundId}:{classId};";
            return new() { Class = Class, Round = Round, PrevRound = Round, NextRound = Round, Athletes = [new() { Id = 5, Bib = "7", Firstname = "Anna", Lastname = "Berg", Club = "SC", Team = "NOR", Status = "", PrevRank = null, PrevPoints = null, PrevDistance = null, Rank = 1, Points = 128.4m, PointsGate = null, PointsWind = null, Behind = null, Distance = 131.5m, Style = [], TimeDiff = null }] };
        }
    }

    private sealed class FakeLive : ILiveDataProvider
    {
        public event EventHandler<LiveDataChangedEventArgs>? DataChanged;
        /// <summary>
        /// Starts with bib 7 so the live endpoint has data to return; the events test clears it.
        /// </summary>
        public LiveDataChangedEventArgs? Last = new("{\"bib\":\"7\"}", null, "h1", null);
        public LiveDataChangedEventArgs? GetLastData() => Last;
        public void Change(string data) { Last = new(data, null, "h2", "h1"); DataChanged?.Invoke(this, Last); }
    }

    private sealed class FakeStartLights : IStartLightsManager
    {
        public event EventHandler<MessageEventArgs>? Broadcast;
        public bool Enabled => true;
        public LightsMessage CreateAllMessage(string? password = null) => new() { Action = "all" };
        /// <summary>
        /// Answers every request with Ok and the request's action, so the POST response shows which
        /// action the server read from the body.
        /// </summary>
        public LightsMessage? HandleMessage(RequestMessage message) => new(ResponseCode.Ok, message.GetAction());
        public void Send(string action) => Broadcast?.Invoke(this, new() { Message = new() { Action = action } });
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port; the listener is stopped so the server
    /// can bind that port.
    /// </summary>
    private static ushort FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// UseProxy is false so loopback requests go straight to the server, and the 5 s timeout keeps
    /// a stuck request from hanging the test.
    /// </summary>
    private static HttpClient Client(ushort port) => new(new HttpClientHandler { UseProxy = false })
    {
        BaseAddress = new Uri($"http://127.0.0.1:{port}/"),
        Timeout = TimeSpan.FromSeconds(5)
    };

    [Fact]
    public async Task AnswersStartListResultsLiveAndStartLightsRequests()
    {
        var tv = new FakeTv();
        var port = FreePort();
        var server = await SpeakerServer.CreateAsync(new FakeLive(), new FakeStartLights(), tv, port, false, "127.0.0.1");
        using var http = Client(port);
        try
        {
            // round=2&class=1 reaches GetStartList with no group, recorded as "start:2:1:".
            var start = await http.GetStringAsync("startlist?round=2&class=1");
            Assert.Contains("\"lastname\":\"Berg\"", start);

            var results = await http.GetStringAsync("resultlist?round=2&class=1");
            // Property names come out in camelCase, with rank and points next to each other.
            Assert.Contains("\"rank\":1,\"points\":128.4", results);
            Assert.Equal("start:2:1:;result:2:1;", tv.Calls);

            Assert.Equal("{\"bib\":\"7\"}", await http.GetStringAsync("live"));

            // The body carries a password and a "start" object; the response has code 0 for Ok and
            // action "start".
            var post = await http.PostAsync("startlights", new StringContent("{\"password\":\"x\",\"start\":{}}", Encoding.UTF8, "application/json"));
            Assert.Contains("\"code\":0,\"action\":\"start\"", await post.Content.ReadAsStringAsync());

            // A GET on startlights gets 404.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("startlights")).StatusCode);
        }
        finally
        {
            await server.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
        }
    }

    [Fact]
    public async Task PushesTvLightsAndLiveToWaitingClient_ThenStopsCleanly()
    {
        var port = FreePort();
        // With no last live data, the stream opens with only the TV and lights events.
        var live = new FakeLive { Last = null };
        var lights = new FakeStartLights();
        var server = await SpeakerServer.CreateAsync(live, lights, new FakeTv(), port, true, "127.0.0.1");
        using var http = Client(port);

        // ResponseHeadersRead returns once the headers arrive and leaves the body open to read as
        // a stream.
        using var response = await http.GetAsync("events", HttpCompletionOption.ResponseHeadersRead);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync());
        // Reads one server-sent event: an "event:" line, a "data:" line and an empty separator
        // line. Only the first read has a timeout, so a missing event fails after 5 s.
        async Task<string> Next()
        {
            var name = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var data = await reader.ReadLineAsync();
            Assert.Equal("", await reader.ReadLineAsync());
            return name + "|" + data;
        }

        // On connect, the server first sends the TV state from CreateAllMessage and then the light
        // state.
        Assert.Equal("event: tv|data: {\"info\":{\"gate\":12,\"lightPhase\":0,\"lightTime\":0,\"lightCurrent\":false}}", await Next());
        Assert.Equal("event: lights|data: {\"action\":\"all\"}", await Next());

        // A TV message handed to the server is pushed to the waiting client.
        server.HandleTvMessage(new TvMessage { Distance = new(131.5m) });
        Assert.Equal("event: tv|data: {\"distance\":{\"value\":131.5}}", await Next());
        lights.Send("green");
        Assert.Equal("event: lights|data: {\"action\":\"green\"}", await Next());
        live.Change("{\"bib\":\"8\"}");
        Assert.Equal("event: live|data: {\"bib\":\"8\"}", await Next());

        // After the stop, the server reports not running, the open stream ends, and a new request
        // fails.
        await server.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(server.Running);
        Assert.Null(await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5)));
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => http.GetStringAsync("startlist"));
    }
}
