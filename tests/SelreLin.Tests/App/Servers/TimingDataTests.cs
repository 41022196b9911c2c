using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.Net;
using SelreLin.Timing;
using SelreLin.Timing.Devices;

namespace SelreLin.Tests.App.Servers;

[Collection("KModels database")]
public class TimingDataTests
{
    private static TimingDevice Connect(TimingDevice device, TimingType type, FakeClient client, SelreLin.App.Net.ServerHandler handler)
    {
        device.Initialize(type, client);
        device.OnTiming += (_, e) => handler.HandleTimingEvent(e);
        device.Start();
        return device;
    }

    [Fact]
    public async Task EmitChipPassing_FinishesTheCompetitorWithThatChip_Etr3TimeFromReferenceFinishesByBib()
    {
        using var f = new CompetitionFixture(CompetitionType.Combined, CombinedFormat.Gundersen, rounds: 1);
        f.Class.CombinedStartTime = new TimeOnly(10, 0);
        var a = f.AddAthlete("A", 1, combined: true);
        var b = f.AddAthlete("B", 2, combined: true);
        (a.CombinedTag, b.CombinedTag) = ("4711", "4712");
        a.CombinedStartTime = new TimeOnly(10, 0, 30);
        b.CombinedBib = 2;
        var state = ServerStates.Create(f);

        var station = new FakeClient();
        Connect(new EmitEcb1(), TimingType.Finish, station, state.ServerHandler);
        station.Feed("\u0002N4711\tC90\tE10:24:56.789\tT00:01:02.500\tM12\tY2031\r\n\u0003");

        Assert.Equal(new TimeOnly(10, 24, 56, 789), a.CombinedFinishTime);
        Assert.Null(b.CombinedFinishTime);
        Assert.Equal(new TimeSpan(0, 0, 24, 26, 700), f.Compute[a].RunTime);   // tenths

        var etr3 = new FakeClient();
        var device = (EmitEtr3)Connect(new EmitEtr3(), TimingType.FinishOffset, etr3, state.ServerHandler);
        device.SetReferenceTime(new TimeOnly(10, 0));
        etr3.Feed("A01000002025:04.500\r\n");
        device.Stop();

        Assert.Equal(new TimeOnly(10, 25, 4, 500), b.CombinedFinishTime);
        await state.ServerHandler.DisposeAsync();
    }
}
