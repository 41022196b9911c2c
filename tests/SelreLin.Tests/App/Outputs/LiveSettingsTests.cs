/*
 * Checks that setting cross-country class ids on LiveDataProvider's ControlInfo makes it publish
 * data in cross-country mode. The published data lists the chosen ids and marks each class of the
 * combined competition as live or not.
 */
using System.Text.Json.Nodes;
using SelreLin.App.Net;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.ImportExport;
using SelreLin.Tests.App.Servers;

namespace SelreLin.Tests.App.Outputs;

[Collection("KModels database")]
public class LiveSettingsTests
{
    [Fact]
    public async Task LiveData_OfACombinedCompetition_CarriesTheChosenCrossCountryClasses()
    {
        using var f = CompetitionFixture.Combined();
        var second = f.AddClass("Juniors");
        f.AddGundersenStarters(("Anna", 95m), ("Berit", 90m));
        f.AddAthlete("Carl", 3, second, combined: true);
        var state = ServerStates.Create(f);
        state.SetIdleStartLights();
        using var repository = Files.Repository(f.Layer, f.Compute);   // the live competitors name their view models
        await using var live = new LiveDataProvider(state);
        // RunContinuationsAsynchronously keeps the awaiting test code off the thread that raises
        // DataChanged. TrySetResult keeps only the first payload.
        var sent = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        live.DataChanged += (_, e) => sent.TrySetResult(e.Data!);

        // what Servers → Live settings sets from the classes chosen in its (WPF) dialog
        live.ControlInfo.CrossCountryClassIds = [second.Id];

        // The wait is capped at 10 seconds, so a missing event fails the test instead of hanging.
        var json = JsonNode.Parse(await sent.Task.WaitAsync(TimeSpan.FromSeconds(10)))!;
        Assert.Equal("Cross-country", (string?)json["Information"]!["Mode"]);
        Assert.Equal([second.Id], json["Information"]!["CClassIds"]!.AsArray().Select(x => (int)x!));
        // Both classes are listed in order, and IsLive is true only for the chosen second class.
        Assert.Equal([(f.Class.Id, false), (second.Id, true)], json["CClasses"]!.AsArray().Select(x => ((int)x!["ClassId"]!, (bool)x["IsLive"]!)));
    }
}
