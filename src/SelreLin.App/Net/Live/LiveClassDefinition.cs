/*
 * Builds a serializable live-feed snapshot of one class round. Name, rank flag and base gate are
 * read from the class and round each time they are accessed. Hill name, judge count, the next
 * round's qualified number and the started flag are captured once in the constructor.
 */
using System.Linq;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;

namespace SelreLin.App.Net.Live;

[System.Serializable]
internal class LiveClassDefinition {
    private readonly ClassRound _classRound;
    private readonly Class _class;
    private readonly Hill? _hill;

    public LiveClassDefinition(ComputeContext compute, ClassRound classRound) {
        _classRound = classRound;
        _class = classRound.Class;
        _hill = classRound.Class.Hill;

        if (_hill is not null) {
            // Requires a HillInfo entry for the class's hill. First throws
            // InvalidOperationException if there is none.
            HillInfo hillInfo = classRound.Class.Competition.HillsInfo.First(x => x.Hill == _hill);
            HillName = _hill.Name;
            NumJudges = hillInfo.NumJudges;
        }
        NextQualifiedNumber = classRound.NextClassRound()?.QualifiedNumber;
        // Every valid competitor needs a jump for this round, or First throws. Started becomes
        // true as soon as any one of them HasJumped.
        Started = compute.Helpers.ValidCompetitors(classRound)
            .Select(x => x.Jumps.First(j => j.Round == classRound.Round))
            .Any(x => x.HasJumped());
    }

    public int Id => _class.Id;

    public int? HillId => _class.Hill?.Id;

    public string Name => _class.Name;

    /// <summary>
    /// For example, Name "Men" on a K90 hill gives "Men K90". Trim only strips the ends, so an
    /// empty Name yields "K90".
    /// </summary>
    public string DisplayName => _hill is null ? Name : $"{Name} K{_hill.KPoint}".Trim();

    public bool Ranked => _class.ActualRanked;

    public int? BaseGate => _classRound.BaseGate;

    public int? NextQualifiedNumber { get; set; }

    public bool Started { get; set; }

    public string? HillName { get; }

    public int NumJudges { get; }

    /// <summary>
    /// A judge count of -1 is what turns this flag on.
    /// </summary>
    public bool LandingJudging => NumJudges == -1;
}
