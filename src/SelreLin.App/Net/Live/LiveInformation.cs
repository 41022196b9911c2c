/*
 * Builds a serializable snapshot of the live competition status from a CompetitionState and a
 * LiveControlInfo. The constructor picks one of two modes: cross-country fills the class ids, the
 * highlighted competitor and the lap number, while jumping captures the current started jump, the
 * jump after it, and its gate and gate points. Most other properties read through to the
 * competition, the control info or global settings each time they are accessed, so they show the
 * values current at that moment. IsCurrentOrNext lets LiveJump compare a jump against the two
 * captured jumps.
 */
using System;
using System.Linq;
using SelreLin.App.Business;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.App.ViewModel.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Computation.Entities;
using SelreLin.Servers.Types;
using SelreLin.App.Data;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveInformation
{
    readonly CompetitionState _state;
    readonly Competition _competition;
    readonly Jump _currentJump;
    readonly Jump _nextJump;
    readonly LiveControlInfo _controlInfo;
    readonly LiveControlInfo.Message _message2;
    /// <summary>
    /// StartLightDisplays returns these fixed display numbers only while the start lights manager
    /// is enabled, and null otherwise.
    /// </summary>
    readonly int[] _startLightDisplays = [1, 2, 3];

    public LiveInformation(CompetitionState state, LiveControlInfo controlInfo, bool isCombined)
    {
        _state = state;
        _competition = state.Competition;
        _controlInfo = controlInfo;
        // Message2 is read once here through GetValue, whereas Message reads Message1 from the
        // control info on every access.
        _message2 = controlInfo.Message2.GetValue();

        if (isCombined)
        {
            Mode = "Cross-country";
            CClassIds = controlInfo.CrossCountryClassIds;
            CHighlightId = controlInfo.GetHighlightCombinedCompetitor();

            // LapIndex is zero-based and a negative value means no lap is selected, so index 0
            // gives LapId 1. LapId stays null when laps are disabled.
            if (_competition.EnableLaps && controlInfo.LapIndex >= 0)
                LapId = controlInfo.LapIndex + 1;
        }
        else
        {
            var current = state.CurrentStartedJump;
            var next = GetNextJump(state, current);
            // True when the jump that has started is also the state's current jump. The result is
            // published as JumpSynced.
            var synced = current == state.CurrentJump;

            Mode = "Jumping";

            _currentJump = current;
            _nextJump = next;

            // With no started jump, every jumping field keeps its default: null ids and gate,
            // false flags, and a null next jump.
            if (current is not null)
            {
                RoundId = current.Round.Id;
                ClassId = current.Competitor.Class?.Id;
                CompetitorId = current.Competitor.Id;
                NextCompetitorId = next?.Competitor.Id;
                Gate = state.Compute[current].GateOrPending;
                // Gate points are computed for the gate or pending value read just above. The out
                // result is discarded.
                GatePoints = state.Compute[current].GetGatePoints(Gate, out _);
                JumpSynced = synced;
                RoundEnded = current.Round.HasEnded;
            }
        }
    }

    public CompetitionType Type => _competition.Type;
    public CombinedFormat CFormat => _competition.CombinedFormat;
    /// <summary>
    /// The prologue timing mode applies only when laps are enabled. Otherwise start-finish timing
    /// is reported.
    /// </summary>
    public TimingMode CTiming => _competition.EnableLaps ? _competition.PrologueTimingMode : TimingMode.StartFinish;
    public TimingMode CLapTiming => _competition.LapTimingMode;
    public bool Teams => _competition.EnableTeams;
    public string Name => _competition.Name;
    public string Club => _competition.Club;
    public string Place => _competition.Place;
    public DateTime? StartTime => _competition.StartTime;
    public bool MassStart => _competition.CrossCountryStart;
    public bool Wind => CompetitionOptions.Instance.EnableWind;
    public bool Laps => _competition.EnableLaps;
    public bool CoachRequest => _competition.ActualCoachRequest;
    public bool StartLights => _state.StartLightsManager.Enabled;
    public int[] StartLightDisplays => _state.StartLightsManager.Enabled ? _startLightDisplays : null;
    public bool HideTeams => Settings.Default.HideTeams;
    public string Mode { get; }
    public int? RoundId { get; }
    public int? ClassId { get; }
    public int? CompetitorId { get; }
    public int? NextCompetitorId { get; }
    public int? LapId { get; }
    public int? Gate { get; }
    public decimal? GatePoints { get; }
    public int[] CClassIds { get; }
    public bool JumpSynced { get; }
    public bool RoundEnded { get; }
    public int? CHighlightId { get; }
    public string Message => _controlInfo.Message1?.Text;
    public DateTime? MessageTimestamp => _controlInfo.Message1?.Time;
    public string Message2 => _message2?.Text;
    public DateTime? MessageTimestamp2 => _message2?.Time;
    public int? StreamListRoundId => _controlInfo.StreamListRound?.Id;
    public int[] StreamListClasses => _controlInfo.GetStreamListClassIds();
    public bool MessageStreamOverlay => _controlInfo.MessageStreamOverlay;
    /// <summary>
    /// Rebuilt from the state's current wind on each read.
    /// </summary>
    public LiveWind WindData => GetWindData();

    public bool IsCurrentOrNext(Jump jump)
    {
        return jump == _currentJump || jump == _nextJump;
    }

    Jump GetNextJump(CompetitionState state, Jump current)
    {
        if (current is null)
            return null;

        // Looks up the jump that follows the current one for the same round and competitor.
        return state.Compute.Helpers.GetNextJump(current.Round, current.Competitor, false);
    }

    LiveWind GetWindData()
    {
        var value = _state.CurrentWind;
        if (value is null)
            return null;

        // A missing speed becomes 0 for each value, and a null wind list becomes an empty array,
        // so WindData is null only when CurrentWind is null.
        var wind = value.Wind?.Select(x => new LiveWindValue(x.Tws ?? 0, x.Side)).ToArray() ?? [];
        return new LiveWind(value.Tws ?? 0, value.Hill?.Direction, wind);
    }
}
