/*
 * Drives LiveTicker through fakes that record each outgoing call as a string, so the tests can
 * check both what would be sent and in what order. The first test follows a session: connect with
 * the token, start, push the last known data, forward a delta and start-light messages, then stop.
 * After the stop, further data, light and resend events must send nothing. The second test shows
 * an empty token is rejected before any call.
 */
using System.Collections.Concurrent;
using SelreLin.Live;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;

namespace SelreLin.Tests.Live;

public class LiveTickerTests
{
    private sealed class FakeLiveInterface : ILiveInterface
    {
        /// <summary>
        /// A concurrent queue, because the ticker may send from other threads while the test reads
        /// the calls.
        /// </summary>
        public readonly ConcurrentQueue<string> Calls = new();
        public event EventHandler? OnReconnect;
        public event EventHandler? OnResend;

        private Task Add(string call) { Calls.Enqueue(call); return Task.CompletedTask; }
        public Task ConnectAsync(string token) => Add("connect:" + token);
        public Task DisconnectAsync() => Add("disconnect");
        public Task StartAsync() => Add("start");
        public Task FinishAsync() => Add("finish");
        public Task SendDeltaAsync(string delta, string hash) => Add($"delta:{delta}:{hash}");
        public Task UpdateDataAsync(string data) => Add("data:" + data);
        public Task SendStartLightsAsync(Message msg) => Add("lights:" + msg.Action);

        /// <summary>
        /// Raises OnResend, which the ticker is subscribed to until it stops.
        /// </summary>
        public void Resend() => OnResend?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Polls every 10 ms for up to 5 s and fails naming the missing call. It is needed because
        /// the ticker sends asynchronously after CreateAsync returns.
        /// </summary>
        public void WaitFor(string call)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!Calls.Contains(call))
            {
                Assert.True(DateTime.UtcNow < until, "missing " + call);
                Thread.Sleep(10);
            }
        }
    }

    private sealed class FakeDataProvider : ILiveDataProvider
    {
        public LiveDataChangedEventArgs? Last { get; set; }
        public event EventHandler<LiveDataChangedEventArgs>? DataChanged;
        public LiveDataChangedEventArgs? GetLastData() => Last;

        public void Change(LiveDataChangedEventArgs e)
        {
            Last = e;
            DataChanged?.Invoke(this, e);
        }
    }

    private sealed class FakeStartLights : IStartLightsManager
    {
        public event EventHandler<MessageEventArgs>? Broadcast;
        public bool Enabled => true;
        public Message CreateAllMessage(string? password = null) => new() { Action = "all" };
        public Message? HandleMessage(RequestMessage message) => null;
        public void Send(string action) => Broadcast?.Invoke(this, new MessageEventArgs { Message = new() { Action = action } });
    }

    [Fact]
    public async Task SendsJumpDataAndStartLights_ThenStopsCleanly()
    {
        var live = new FakeLiveInterface();
        // The last known data has no delta, so the ticker is expected to send it as full data
        // after starting.
        var data = new FakeDataProvider { Last = new("{\"bib\":\"7\"}", null, "h1", null) };
        var lights = new FakeStartLights();

        var ticker = await LiveTicker.CreateAsync(live, data, lights, "tok");
        // Connect with the token has to come before start.
        Assert.Equal(["connect:tok", "start"], live.Calls.Take(2));
        live.WaitFor("data:{\"bib\":\"7\"}");

        data.Change(new("{\"bib\":\"7\",\"distance\":131.5}", "@@ -1 +1 @@", "h2", "h1"));
        live.WaitFor("delta:@@ -1 +1 @@:h2");
        lights.Send("green");
        // The first lights call comes from CreateAllMessage, the second from the broadcast of
        // "green".
        live.WaitFor("lights:all");
        live.WaitFor("lights:green");

        // WaitAsync bounds a hanging stop to 5 s instead of blocking the test run.
        await ticker.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("disconnect", live.Calls.Last());

        // Nothing may be added after the stop. The 200 ms pause gives any late send time to appear
        // in the count.
        var count = live.Calls.Count;
        data.Change(new("{}", "@@ x @@", "h3", "h2"));
        lights.Send("red");
        live.Resend();
        await Task.Delay(200);
        Assert.Equal(count, live.Calls.Count);
    }

    [Fact]
    public async Task NoToken_DoesNotConnect()
    {
        var live = new FakeLiveInterface();
        // The empty queue proves no connect was tried before the token was rejected.
        await Assert.ThrowsAsync<ArgumentException>(() => LiveTicker.CreateAsync(live, new FakeDataProvider(), new FakeStartLights(), ""));
        Assert.Empty(live.Calls);
    }
}
