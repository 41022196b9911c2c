using System.Reflection;
using SelreLin.App.Business;
using SelreLin.App.ImportExport;
using SelreLin.App.ViewModel;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class CrossCountryTests
{
    [Fact]
    public void FinishTimesFile_FeedsTheComputedResults()
    {
        using var f = new CompetitionFixture(CompetitionType.Combined, CombinedFormat.Gundersen, rounds: 1);
        using var files = new Files();
        f.Class.CombinedPointFactor = 15m;
        f.Class.CombinedStartTime = new TimeOnly(10, 0);
        var a = f.AddAthlete("A", 1, combined: true);
        var b = f.AddAthlete("B", 2, combined: true);
        SetJump(a, 0, 95m);
        SetJump(b, 0, 92.5m);
        new StartTimeSetter(f.Compute).SetStartTimes();
        (a.CombinedBib, b.CombinedBib) = (1, 2);
        // the importer finds the competitors' view models in EntityRepository.Instance (no property listeners: they need the Windows desktop)
        var instance = typeof(EntityRepository).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!;
        instance.SetValue(null, typeof(EntityRepository).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single().Invoke([f.Layer, f.Compute, true, false]));
        try
        {
            files.Import(new CrossCountryImporter(f.Competition, importFinishTimes: true), files.Write("finish.csv", "Bib,Finish\n1,10:25:00.0\n2,10:24:50.0\n"));
        }
        finally
        {
            instance.SetValue(null, null);
        }
        f.Recompute();

        Assert.Equal((new TimeOnly(10, 25), new TimeOnly(10, 24, 50)), (a.CombinedFinishTime, b.CombinedFinishTime));
        Assert.Equal(new int?[] { 2, 1 }, new[] { a, b }.Select(x => f.Compute[x].CcTotalTimeRank));
    }
}
