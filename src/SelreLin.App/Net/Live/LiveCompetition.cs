/*
 * Assembles the whole live-feed document for a competition and serializes it to JSON. The
 * constructor builds the information blocks first, then AddData fills round definitions, hills,
 * teams, competitors, rounds and combined lap classes in that order. The competitor and round
 * sections share one list of valid competitors. ToJson writes string enums, omits null properties,
 * uses relaxed escaping and writes decimals through NonSignificantDecimalConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using SelreLin.App.Business;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Properties;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Net.Live;

[System.Serializable]
internal class LiveCompetition {
    /// <summary>
    /// Static options, shared by every ToJson call.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new() {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter(), new NonSignificantDecimalConverter() }
    };

    private readonly CompetitionState _state;

    private Competition Competition =>_state.Competition;

    public List<LiveRoundDefinition> RoundList { get; } = [];

    public List<LiveHill> Hills { get; } = [];

    public List<LiveTeamDefinition> Teams { get; } = [];

    public List<LiveCompetitor> Competitors { get; } = [];

    public List<LiveRound> Rounds { get; } = [];

    public List<LiveLapClass> CClasses { get; } = [];

    public LiveCompetition(CompetitionState state, LiveControlInfo controlInfo, bool isCombined) {
        _state = state;
        // Information must exist before AddData runs, because AddRounds passes it into each
        // LiveRound.
        Information = new LiveInformation(state, controlInfo, isCombined);
        CompetitionInfo = new LiveCompetitionInfo(state.Competition);

        // Only a combined competition marks the control info's cross-country classes as current.
        // Otherwise the empty array leaves every lap class non-current.
        AddData(isCombined ? controlInfo.CrossCountryClassIds : []);
    }

    public int Version => 25;

    /// <summary>
    /// Falls back to "en" when the language setting is null or empty.
    /// </summary>
    public string Language => !String.IsNullOrEmpty(Settings.Default.Language) ? Settings.Default.Language : "en";

    public LiveInformation Information { get; private set; }

    public LiveCompetitionInfo CompetitionInfo { get; private set; }

    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);

    private void AddData(params int[] currentCombinedClassIds) {
        // Materialized once so that the competitor and round sections see the same set and the
        // query is not re-run.
        List<Competitor> competitors = _state.Compute.Helpers.ValidCompetitors().ToList();

        AddRoundDefinitions();
        AddHills();
        AddTeams();
        AddCompetitors(competitors);
        AddRounds(competitors);
        AddCombinedClasses(currentCombinedClassIds);
    }

    private void AddRoundDefinitions() {
        foreach (Round round in Competition.RoundsOrdered) {
            RoundList.Add(new LiveRoundDefinition(_state.Compute, round));
        }
    }

    private void AddHills() {
        // Hills are listed by ascending K-point.
        foreach (HillInfo hillInfo in Competition.HillsInfo.OrderBy(x => x.Hill.KPoint)) {
            Hills.Add(new LiveHill(hillInfo));
        }
    }

    private void AddTeams() {
        foreach (JumpingTeam team in Competition.JumpingTeams) {
            Teams.Add(new LiveTeamDefinition(team));
        }
    }

    private void AddCompetitors(List<Competitor> competitors) {
        foreach (Competitor competitor in competitors) {
            Competitors.Add(new LiveCompetitor(competitor));
        }
    }

    private void AddRounds(List<Competitor> competitors) {
        foreach (Round round in Competition.RoundsOrdered) {
            Rounds.Add(new LiveRound(_state.Compute, Information, round, competitors));
        }
    }

    private void AddCombinedClasses(int[] currentClassIds) {
        // Only classes with combined competitors are included. They are ordered by the order index
        // of their first counting class round, and classes without one come last.
        foreach (Class lclass in Competition.Classes.Where(x => x.CombinedCompetitors.Any()).OrderByNullLast(x => x.FirstCountingClassRound?.OrderIndex)) {
            bool isCurrent = currentClassIds.Contains(lclass.Id);
            CClasses.Add(new LiveLapClass(_state.Compute, lclass, isCurrent));
        }
    }
}

/// <summary>
/// Write-only converter: Read always throws, so these options cannot deserialize decimals.
/// </summary>
class NonSignificantDecimalConverter: JsonConverter<decimal> {
    public override decimal Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
        throw new JsonException();
    }

    public override void Write(Utf8JsonWriter writer, decimal value, JsonSerializerOptions options) {
        // value converter converts 90 to 90.000000 - closest way to skip is to treat it as a literal even though it' not
        writer.WriteRawValue(value.ToString("G0", System.Globalization.CultureInfo.InvariantCulture), false);
    }
}
