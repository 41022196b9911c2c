/*
 * Exposes one hill of a competition for live output, reading the hill's figures and the judges
 * through to the entities on each access. Only the jury roster is copied, once, in the
 * constructor.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Net.Live;

[Serializable]
internal class LiveHill
{
    private Competition _competition;
    private readonly HillInfo _hillInfo;
    private readonly Hill _hill;
    
    public LiveHill(HillInfo hillInfo)
    {
        _competition = hillInfo.Competition;
        _hillInfo = hillInfo;
        _hill = hillInfo.Hill;

        Jury = new Dictionary<string, string>();

        // Of the seven official slots, only jury-flagged ones with a non-blank designation and
        // person enter Jury. If a designation repeats, the later slot's person is kept.
        for (var i = 0; i < 7; i++)
        {
            var designation = hillInfo.GetDesignation(i);
            var person = hillInfo.GetPerson(i);
            var jury = hillInfo.GetJury(i);

            if (jury && !designation.IsNullOrWhiteSpace() && !person.IsNullOrWhiteSpace())
            {
                Jury[designation] = person;
            }
        }
    }

    public int Id => _hill.Id;

    public int KPoint => _hill.KPoint;

    public decimal MeterValue => _hill.MeterValue;

    public int? HillSize => _hill.HillSize;
    public decimal? HillRecord => _hill.HillRecord;
    /// <summary>
    /// Same gate factor choice as the competition snapshot's hill: the distance factor when
    /// ActualDistanceGates is set.
    /// </summary>
    public decimal? GateFactor => _competition.ActualDistanceGates ? _hill.GateDistanceFactor : _hill.GateFactor;
    public decimal? JuryDistance => _hill.JuryDistance;
    public decimal? HeadFactor => _hill.HeadFactor;
    public decimal? TailFactor => _hill.TailFactor;

    public string JudgeA => _hillInfo.JudgeA;
    public string JudgeB => _hillInfo.JudgeB;
    public string JudgeC => _hillInfo.JudgeC;
    public string JudgeD => _hillInfo.JudgeD;
    public string JudgeE => _hillInfo.JudgeE;

    public Dictionary<string, string> Jury { get; }
}
