/*
 * Tests three outputs built from the same two-jump competition. They cover the speaker HTTP
 * server's start and result lists, the live ticker's data sent through ILiveInterface, and the FIS
 * live server's message after a jump edit. NoLive and NoLights fill the speaker server's other
 * dependencies with empty behaviour. RecordingLive captures the first data upload, and Edit raises
 * a listener's Edited event through reflection. Each test builds its server from
 * ServerStates.Create and stops it in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.ViewModel;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Live;
using SelreLin.App.Net;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.Live;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;
using Message = SelreLin.Live.Types.StartLights.Message;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.ImportExport;
using SelreLin.Tests.App.Servers;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Outputs;

[Collection("KModels database")]
public class OutputsTests
{
    /// <summary>
    /// Every jump shares these five style marks, so only distance separates the athletes.
    /// </summary>
    private static readonly decimal[] Style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];

    /// <summary>
    /// Reports no live data. Adding or removing DataChanged handlers does nothing, so subscribers
    /// are never called.
    /// </summary>
    private sealed class NoLive : ILiveDataProvider
    {
        public event EventHandler<LiveDataChangedEventArgs>? DataChanged { add { } remove { } }
        public LiveDataChangedEventArgs? GetLastData() => null;
    }

    /// <summary>
    /// Start lights are disabled, and every request is answered with null.
    /// </summary>
    private sealed class NoLights : IStartLightsManager
    {
        public event EventHandler<MessageEventArgs>? Broadcast { add { } remove { } }
        public bool Enabled => false;
        public Message CreateAllMessage(string? password = null) => new();
        public Message? HandleMessage(RequestMessage message) => null;
    }

    private sealed class RecordingLive : ILiveInterface
    {
        /// <summary>
        /// Completed with the first UpdateDataAsync payload. Later payloads are ignored, and the
        /// awaiting test code does not run on the caller's thread.
        /// </summary>
        public readonly TaskCompletionSource<string> Data = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public event EventHandler? OnReconnect { add { } remove { } }
        public event EventHandler? OnResend { add { } remove { } }
        public Task ConnectAsync(string token) => Task.CompletedTask;
        public Task DisconnectAsync() => Task.CompletedTask;
        public Task StartAsync() => Task.CompletedTask;
        public Task FinishAsync() => Task.CompletedTask;
        public Task SendDeltaAsync(string delta, string hash) => Task.CompletedTask;
        public Task UpdateDataAsync(string data) { Data.TrySetResult(data); return Task.CompletedTask; }
        public Task SendStartLightsAsync(Message msg) => Task.CompletedTask;
    }

    /// <summary>Raises the listener's Edited as its dispatcher flush does.</summary>
    private static void Edit<T>(TypedEditListener<T> listener, T item, params PropertyName[] names) =>
        ((MulticastDelegate?)typeof(TypedEditListener<T>).GetField(nameof(listener.Edited), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(listener))
        ?.DynamicInvoke(listener, new TypedEditEventArgs<T>(true, new() { [item] = [.. names] }));

    /// <summary>
    /// Builds the shared competition: bib 7 jumps 95.5 m and bib 8 jumps 90 m with equal style at
    /// gate 10, so bib 7 ranks first. Both jumps are handed back to the caller.
    /// </summary>
    private static CompetitionFixture Competition(out Jump first, out Jump second)
    {
        var f = new CompetitionFixture(CompetitionType.Individual);
        // Wind is switched off in the global Settings.Default, so it plays no part in the computed
        // points.
        Settings.Default.EnableWind = false;
        foreach (var cr in f.Class.ClassRounds)
            cr.BaseGate = 10;
        var a = f.AddAthlete("Anna", 7);
        var b = f.AddAthlete("Berit", 8);
        first = SetJump(a, 0, 95.5m, Style, gate: 10);
        second = SetJump(b, 0, 90m, Style, gate: 10);
        f.Recompute();
        return f;
    }

    [Fact]
    public async Task SpeakerServer_AnswersStartAndResultListsOfTheCompetition()
    {
        using var f = Competition(out var first, out _);
        var state = ServerStates.Create(f);
        // The probe's free port is released and then passed to SpeakerServer.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = await SpeakerServer.CreateAsync(new NoLive(), new NoLights(), new TvDataProvider(state), port, true, "127.0.0.1");
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(10) };
            // Both lists are requested for the first round and the fixture class, by id.
            var query = $"?round={f.Round(0).Id}&class={f.Class.Id}";

            var start = JsonNode.Parse(await http.GetStringAsync("startlist" + query))!;
            var result = JsonNode.Parse(await http.GetStringAsync("resultlist" + query))!;

            // The start list keeps bib order 7, 8, with bibs as strings.
            Assert.Equal(["7", "8"], start["athletes"]!.AsArray().Select(x => (string?)x!["bib"]));
            var athletes = result["athletes"]!.AsArray();
            Assert.Equal(["7", "8"], athletes.Select(x => (string?)x!["bib"]));
            // The first result row carries the computed total and rank 1, since 95.5 m beats 90 m.
            Assert.Equal(f.Compute[first].TotalPoints, (decimal?)athletes[0]!["points"]);
            Assert.Equal(1, (int?)athletes[0]!["rank"]);
        }
        finally
        {
            await server.StopAsync();
        }
    }

    [Fact]
    public async Task LiveTicker_SendsTheCompetitionWithTheJumpThroughItsInterface()
    {
        using var f = Competition(out var first, out _);
        var state = ServerStates.Create(f);
        state.SetIdleStartLights();
        using var repository = Files.Repository(f.Layer, f.Compute);   // the live competitors name their view models
        var live = new RecordingLive();
        await using var data = new LiveDataProvider(state);
        // Data is expected to reach UpdateDataAsync after creation alone, with no jump edit.
        var ticker = await LiveTicker.CreateAsync(live, data, state.StartLightsManager, "token");
        try
        {
            var json = JsonNode.Parse(await live.Data.Task.WaitAsync(TimeSpan.FromSeconds(10)))!;

            var athlete = json["Competitors"]!.AsArray().Single(x => (string?)x!["Bib"] == "7")!;
            // Jumps are matched to the athlete by comparing CompetitorId with the competitor's Id.
            var jump = json["Rounds"]![0]!["Jumps"]!.AsArray().Single(x => (int?)x!["CompetitorId"] == (int?)athlete["Id"])!;
            Assert.Equal(95.5m, (decimal?)jump["Distance"]);
            // Distance and total points in the upload must equal the jump's distance and its
            // computed total.
            Assert.Equal(f.Compute[first].TotalPoints, (decimal?)jump["TotalPoints"]);
        }
        finally
        {
            await ticker.StopAsync();
        }
    }

    [Fact]
    public async Task LiveFis_JumpEdit_SendsLengthAndPointsWithTheCodex()
    {
        using var f = Competition(out _, out var second);
        // Bib 8's distance changes to 101 m and is recomputed before the FIS server starts.
        second.Distance = 101m;
        f.Recompute();
        var state = ServerStates.Create(f);
        using var fis = new FisLiveStandIn();
        var settings = new LiveFisSettings { Host = "127.0.0.1", PortJp = fis.Port, Codex = 3456, Password = "pw", Discipline = "SJI", Category = "WC" };
        var server = await LiveFisServer.CreateAsync(state, settings, LiveFisMode.Jumping, f.Class);
        try
        {
            // Raises the jump listener's Edited event for the distance change only.
            Edit(state.JumpEditListener, second, PropertyName.Distance);

            // the edit sends the distance alone (the resend on start carries all results)
            var message = await fis.WaitForAsync(x => x.Contains("<length>101</length>") && !x.Contains("<cumul"));
            // Points are formatted with the invariant culture so the decimal separator matches the
            // XML text.
            var points = f.Compute[second].PointsDistance!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Assert.Contains("codex=\"3456\"", message);
            // The length element carries bib 8, the length, a diff of any text, and the distance
            // points.
            Assert.Matches($"<length bib=\"8\"><length>101</length><diff>[^<]*</diff><points>{points}</points></length>", message);
        }
        finally
        {
            await server.StopAsync();
        }
    }
}
