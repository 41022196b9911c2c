/*
 * Drives Emit timing devices through a fake client or a loopback HTTP service. Raw protocol input
 * must produce exactly one timing event carrying the parsed tag or bib, time and type, and device
 * commands must appear in the client's sent log. The GPRS device first polls with a fixed time to
 * get the service's status time, then polls from that time to receive a passing.
 */
using System.Collections.Concurrent;
using SelreLin.Net.Communication.Emit;
using SelreLin.Tests.Net;
using SelreLin.Timing;
using SelreLin.Timing.Devices;

namespace SelreLin.Tests.Timing;

public class TimingDeviceTests
{
    [Fact]
    public void EmitStation_ReportsThePassingOfAChip()
    {
        var client = new FakeClient();
        var device = new EmitEcb1();
        device.Initialize(TimingType.Split, client);
        var events = new List<TimingEventArgs>();
        device.OnTiming += (_, e) => events.Add(e);
        device.Start();

        client.Feed("\u0002N4711\tC90\tE12:34:56.789\tT00:01:02.500\tM12\tY2031\r\n\u0003");
        client.Feed("\u0002Y2031\tV3\r\n\u0003");

        var e = Assert.Single(events);
        // Bib is null because the station reports only the chip tag.
        Assert.Equal(("ECB1", "4711", null, TimingType.Split), (e.Device, e.Tag, e.Bib, e.Type));
        Assert.Equal(new TimeSpan(0, 12, 34, 56, 789), e.Time);
        Assert.True(device.Running && client.Started);

        device.SetClock(new TimeOnly(12, 0));
        device.SetCode(7);
        // Each command goes out as one line starting with "/" and ending in CRLF.
        Assert.Equal(["/SC12:00:00\r\n", "/SU7\r\n"], client.Sent);
    }

    [Fact]
    public void Etr3_ReportsBibAndRunTimeAgainstTheReferenceAndAsksForTheNext()
    {
        var client = new FakeClient();
        var device = new EmitEtr3();
        device.Initialize(TimingType.FinishOffset, client);
        // The reference time is set before Start, and the event echoes it as ReferenceTime.
        device.SetReferenceTime(new TimeOnly(10, 0));
        var events = new List<TimingEventArgs>();
        device.OnTiming += (_, e) => events.Add(e);
        device.Start();
        try
        {
            // The assertions expect bib 42 and run time 12:34.567 from this line.
            client.Feed("A01000042012:34.567\r\n");
        }
        finally
        {
            device.Stop();
        }

        var e = Assert.Single(events);
        Assert.Equal(("42", new TimeSpan(0, 0, 12, 34, 567), new TimeOnly(10, 0)), (e.Bib, e.Time, e.ReferenceTime));
        Assert.Equal(TimingType.FinishOffset, e.Type);
        // After the record the device sends "+\r" to ask for the next one.
        Assert.Contains("+\r", client.Sent);
    }

    [Fact]
    public async Task Ets1Gprs_PollsTheServiceFromItsStatusTimeAndReportsPassings()
    {
        // The fake service answers the request whose time equals the fixed string with a status
        // time and answers every other request with a passing.
        using var cloud = new LoopbackHttp(r => r.QueryString["time"] == "9999-01-01 01:01:01"
            ? (200, "&2025-01-05 10:00:00\r\n")
            : (200, "N4711\tE10:01:02.345\tz2025-01-05 10:01:02\r\n"));
        var device = new EmitEts1Gprs { RequestInterval = 50 };
        device.Initialize(TimingType.Finish, new GprsClient(cloud.Address, "123456789"));
        var events = new ConcurrentQueue<TimingEventArgs>();
        device.OnTiming += (_, e) => events.Enqueue(e);
        device.Start();
        TimingEventArgs e;
        try
        {
            // Waits until the queue holds an event; a ConcurrentQueue is used because the polling
            // may raise events off the test thread.
            e = await LoopbackHttp.WaitFor(() => events.TryPeek(out var x) ? x : null);
        }
        finally
        {
            device.Stop();
        }

        Assert.Equal(("4711", new TimeSpan(0, 10, 1, 2, 345), TimingType.Finish), (e.Tag, e.Time, e.Type));
        Assert.Equal(new DateTime(2025, 1, 5, 10, 1, 2), e.EventTime);
        // The lock guards the request list while the server may still be appending. The second
        // request carries the status time returned by the first.
        lock (cloud.Requests)
        {
            Assert.Equal("123456789", cloud.Requests[0].QueryString["serial"]);
            Assert.Equal("2025-01-05 10:00:00", cloud.Requests[1].QueryString["time"]);
        }
        Assert.False(device.Running);
    }
}
