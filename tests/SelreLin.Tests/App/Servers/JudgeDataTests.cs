using System.Net.Sockets;
using System.Text;
using SelreLin.App.Business;
using SelreLin.App.Net;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.Servers;

[Collection("KModels database")]
public sealed class JudgeDataTests : IDisposable
{
    private readonly CompetitionFixture _f = new(CompetitionType.Individual);
    private readonly CompetitionState _state;
    private readonly JudgeServer _server;
    private readonly string _target;

    private sealed class Handler(ServerHandler handler) : IServerHandler
    {
        public void HandleJudgeEvent(JudgeDataEventArgs e) => handler.HandleJudgeEvent(e);
    }

    public JudgeDataTests()
    {
        _f.AddAthlete("A", 1);
        _f.AddAthlete("B", 2);
        _state = ServerStates.Create(_f);
        ServerStates.WaitForJudgePort();
        _server = new JudgeServer(new Handler(_state.ServerHandler), new JudgeDataProvider(_state), null, "secret", new CancellationTokenSource());
        _target = $"\"{_state.CurrentRound.Name}\" {_state.CurrentCompetitor.DisplayBib}";
    }

    private static string Send(string line, TcpClient tablet = null)
    {
        using var own = tablet == null ? new TcpClient() : null;
        tablet ??= own;
        tablet.ReceiveTimeout = 5000;
        if (!tablet.Connected) tablet.Connect("127.0.0.1", 8001);
        var stream = tablet.GetStream();
        stream.Write(Encoding.UTF8.GetBytes(line + "\n"));
        var buffer = new byte[256];
        return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer)).Trim();
    }

    [Fact]
    public async Task TabletDistanceAndFiveStyleMarks_ReachTheCurrentJumpAndItsPoints_StopEndsTheListener()
    {
        var jump = _state.CurrentJump;
        Assert.Equal("ok", Send($"set distance {_target} 95.5"));
        foreach (var (judge, mark) in new[] { ("a", "17.5"), ("b", "18.0"), ("c", "18.5"), ("d", "18.0"), ("e", "17.0") })
            Assert.Equal("ok", Send($"set {judge} {_target} {mark}"));

        Assert.Equal((95.5m, 17.5m, 18.0m, 18.5m, 18.0m, 17.0m), (jump.Distance, jump.StyleA, jump.StyleB, jump.StyleC, jump.StyleD, jump.StyleE));
        Assert.Equal(71.0m, _f.Compute[jump].PointsDistance);
        Assert.Equal(53.5m, _f.Compute[jump].PointsStyle);

        using var tablet = new TcpClient();
        Assert.Equal("pong", Send("ping", tablet));
        await _server.StopAsync();
        Assert.False(_server.Running);
        Assert.Equal(0, tablet.GetStream().Read(new byte[16]));
    }

    [Fact]
    public void EquipmentControl_WrongPasswordRefused_InvalidSkisDisqualify()
    {
        Assert.Equal("unauthorized", Send($"set ec {_target} wrong InvalidSkis skis"));
        Assert.Equal(StatusFlag.None, _state.CurrentJump.Status);
        Assert.Equal("ok", Send($"set ec {_target} secret InvalidSkis skis"));
        Assert.Equal((StatusFlag.DSQ, "skis"), (_state.CurrentJump.Status, _state.CurrentJump.Reason));
    }

    [Fact]
    public void Speed_SetsTheJumpSpeed_AboveSpeedMaxIsIgnored()
    {
        Settings.Default.SpeedMax = 100;
        Assert.Equal("ok", Send($"set speed {_target} 88.4"));
        Assert.Equal("ok", Send($"set speed {_target} 120.0"));
        Assert.Equal(88.4m, _state.CurrentJump.Speed);
    }

    public void Dispose()
    {
        _server.StopAsync().Wait(5000);
        _state.ServerHandler.DisposeAsync().AsTask().Wait(5000);
        _f.Dispose();
    }
}
