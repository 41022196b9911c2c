using System.Net.Sockets;
using System.Text;
using SelreLin.Servers;
using SelreLin.Servers.Types;

namespace SelreLin.Tests.Servers;

public sealed class JudgeServerFixture : IDisposable, IJudgeDataProvider
{
    public TestHandler Handler { get; } = new();
    public JudgeServer Server { get; }

    public JudgeServerFixture() => Server = new JudgeServer(Handler, this, null, "secret", new CancellationTokenSource());

    public JudgeStatus? GetStatus(long? timestamp) => new() { Timestamp = timestamp, Bib = "7" };
    public JudgeCompetition? GetCompetition() => new() { Id = 3 };

    public void Dispose() => Server.StopAsync().Wait(5000);
}

// the judge server listens on 8001, as in the App.Servers tests of that collection: never at the same time
[Collection("KModels database")]
public class JudgeServerTests(JudgeServerFixture fixture) : IClassFixture<JudgeServerFixture>
{
    private const string Address = "127.0.0.1:8001";

    private static string Send(string text)
    {
        using var client = new TcpClient();
        client.ReceiveTimeout = 5000;
        client.Connect("127.0.0.1", 8001);
        var stream = client.GetStream();
        stream.Write(Encoding.UTF8.GetBytes(text));
        var buffer = new byte[1024];
        var n = stream.Read(buffer);
        return Encoding.UTF8.GetString(buffer, 0, n).Trim();
    }

    [Fact]
    public void TabletDistanceAndStyle_ReachHandler()
    {
        new JudgeClient().SendDistance(Address, "Round 1", "12", 123.5, 2, 1700000000123);

        var distance = fixture.Handler.Next<DistanceDataEventArgs>();
        Assert.Equal(123.5m, distance.Distance);
        Assert.Equal(1700000000123, distance.LandingTimestamp);
        Assert.Equal("Round 1", distance.Round);
        Assert.Equal("12", distance.Bib);
        Assert.Equal(2, fixture.Handler.Next<LandingDataEventArgs>().Landing);

        Assert.Equal("ok", Send("set b \"Round 1\" 12 17.5\n"));
        var style = fixture.Handler.Next<StyleDataEventArgs>();
        Assert.Equal(JudgeType.StyleB, style.Type);
        Assert.Equal(17.5m, style.Style);
        Assert.Equal("12", style.Bib);
    }

    [Fact]
    public void EquipmentControl_WrongPasswordIsRefused_RightOneAccepted()
    {
        Assert.Equal("unauthorized", Send("set ec 1 12 wrong DSQ \"suit too wide\"\n"));
        Assert.Equal("ok", Send("set ec 1 12 secret DSQ \"suit too wide\"\n"));

        var ec = fixture.Handler.Next<EquipmentControlDataEventArgs>();
        Assert.Equal(EquipmentFlag.DSQ, ec.Flag);
        Assert.Equal("suit too wide", ec.Reason);
        Assert.Equal(0, fixture.Handler.Count);
    }

    [Fact]
    public void MalformedLines_AreRefused()
    {
        Assert.Equal("error", Send("  \n"));

        // A bad number gets no answer at all and hands nothing on.
        using var client = new TcpClient();
        client.ReceiveTimeout = 1000;
        client.Connect("127.0.0.1", 8001);
        var stream = client.GetStream();
        stream.Write("set distance 1 12 abc\n"u8);
        Assert.Throws<IOException>(() => stream.Read(new byte[64]));
        Assert.Equal(0, fixture.Handler.Count);
    }

    [Fact]
    public void Status_IsServedFromDataProvider()
    {
        var status = new JudgeClient().GetStatus(Address);
        Assert.Equal("7", status?.Bib);
    }
}
