/*
 * Feeds timing data into a competition state's ServerHandler and checks the finish and run times
 * it records. Connect wires a timing device to a fake client and forwards each timing event
 * straight to the handler, while the lap tests skip devices and hand events over through Feed. The
 * first test covers a chip station that finishes the athlete with the matching tag, and a device
 * whose times count from a reference time and finish an athlete by bib. The other two cover kombi
 * sprint laps timed by start and finish or by run time alone.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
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
        // The handler is subscribed before Start, so events the device raises once started reach
        // it.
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
        // B gets a combined bib, by which the second device's time finds it.
        b.CombinedBib = 2;
        var state = ServerStates.Create(f);

        var station = new FakeClient();
        Connect(new EmitEcb1(), TimingType.Finish, station, state.ServerHandler);
        station.Feed("\u0002N4711\tC90\tE10:24:56.789\tT00:01:02.500\tM12\tY2031\r\n\u0003");

        Assert.Equal(new TimeOnly(10, 24, 56, 789), a.CombinedFinishTime);
        Assert.Null(b.CombinedFinishTime);
        // Run time is the finish less the athlete's own start: 10:24:56.789 - 10:00:30 =
        // 24:26.789, cut to 24:26.7.
        Assert.Equal(new TimeSpan(0, 0, 24, 26, 700), f.Compute[a].RunTime);   // tenths

        var etr3 = new FakeClient();
        var device = (EmitEtr3)Connect(new EmitEtr3(), TimingType.FinishOffset, etr3, state.ServerHandler);
        // This device's times count from the 10:00 reference, so the asserted finish lies 25:04.5
        // after it.
        device.SetReferenceTime(new TimeOnly(10, 0));
        etr3.Feed("A01000002025:04.500\r\n");
        device.Stop();

        Assert.Equal(new TimeOnly(10, 25, 4, 500), b.CombinedFinishTime);
        await state.ServerHandler.DisposeAsync();
    }

    /// <summary>A kombi sprint athlete after the prologue, with the tag 4711 and lap 1 starting at 10:10.</summary>
    private static Lap KombiSprintLap(CompetitionFixture f, TimingMode mode)
    {
        f.Competition.LapTimingMode = mode;
        var a = f.AddAthlete("A", 1, combined: true);
        (a.CombinedTag, a.CombinedStartTime, a.CombinedFinishTime) = ("4711", new TimeOnly(10, 0), new TimeOnly(10, 5));
        f.Layer.AddLapInfo(new LapInfo(f.Class) { StartTime = new TimeOnly(10, 10), StartInterval = 30 });
        // Single requires the added lap info to have given the athlete exactly one lap.
        return a.Laps.Single();
    }

    private static void Feed(SelreLin.App.Net.ServerHandler handler, TimingType type, TimeSpan time)
    {
        // Each event goes in with lap index 0 and tag 4711, the athlete's tag.
        handler.TimingLapIndex = 0;
        handler.HandleTimingEvent(new TimingEventArgs(null, "Test", null, "4711", time, type));
    }

    [Fact]
    public async Task StartFinishLap_StartFromTheSetter_FinishFromADevice_GiveTheRunTime()
    {
        using var f = CompetitionFixture.Combined(CombinedFormat.KombiSprint);
        var lap = KombiSprintLap(f, TimingMode.StartFinish);
        var state = ServerStates.Create(f);

        Assert.True(f.Competition.EnableLapTimingStartFinish);   // what the cross-country page's SetLapStartTimes checks
        // Heat groups are set before the lap start times, and the setter then places the lap at
        // the lap info's 10:10 start.
        Assert.True(f.Compute.SetHeatGroups(0));
        new StartTimeSetter(f.Compute).SetLapStartTimes(f.Competition.Classes, 0);
        Assert.Equal(new TimeOnly(10, 10), lap.StartTime);

        Feed(state.ServerHandler, TimingType.Finish, new TimeSpan(10, 13, 30));
        Assert.Equal(new TimeOnly(10, 13, 30), lap.FinishTime);
        // 210 s is 10:13:30 less the lap start of 10:10.
        Assert.Equal(TimeSpan.FromSeconds(210), f.Compute[lap].RunTime);
        await state.ServerHandler.DisposeAsync();
    }

    [Fact]
    public async Task TimeOnlyLap_RunTimeFromADeviceIsTheLapsRunTime()
    {
        using var f = CompetitionFixture.Combined(CombinedFormat.KombiSprint);
        var lap = KombiSprintLap(f, TimingMode.TimeOnly);
        var state = ServerStates.Create(f);

        // No lap start is set here; the 200 s from the event becomes the lap's run time as it
        // stands.
        Feed(state.ServerHandler, TimingType.RunTime, TimeSpan.FromSeconds(200));

        Assert.Equal(TimeSpan.FromSeconds(200), f.Compute[lap].RunTime);
        await state.ServerHandler.DisposeAsync();
    }
}
