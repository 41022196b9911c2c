using SelreLin.Core.Localization;
using SelreLin.Core.Properties;

namespace SelreLin.Core.Data;

// Numbers fixed by the SQL in UpgradeHelper: Gender=Female+1, Status 1..7.
public enum Gender
{
    [LocalizedDescription(R.None)] None = 0,
    [LocalizedDescription(R.Male)] Male = 1,
    [LocalizedDescription(R.Female)] Female = 2,
}

public enum StatusFlag
{
    None = 0,
    DNS = 1,
    DNF = 2,
    DSQ = 3,
    Advice = 4,
    OK = 5,
    Warning = 6,
    NPS = 7,
}

// WC, COC and FIS came later; TypeExtensions.OrderedCupGroups gives the display order.
public enum CupGroup
{
    None,
    Elite,
    A,
    B,
    C,
    D,
    WC,
    COC,
    FIS,
}

public enum CupDevelopmentLevel
{
    None,
    Elite,
    A,
    B,
    C,
    D,
}

public enum KombiMode
{
    Mode25_10,
    Mode20_10,
    Mode20_8,
    Mode16_8,
}

public enum CombinedFormat
{
    Individual,
    Gundersen = Individual,
    Compact,
    MassStart,
    Team,
    TeamSprint,
    // The numbers left out were other versions' spellings of these formats, joined in their callers (README); stored numbers stay.
    SuperSprint = 6,
    KombiSprint,
    Unranked = 12,
    SingleJumpPrependScores,
    Boenisch,
    Inverted = 17,
    ReducedCC,
    SeparateDay,
    CompactMassStart,
    ClassicSprintFIS,
}

public enum CompetitionType
{
    Individual,
    Team,
    Combined,
    // CrossCountry and HillTesting (Combined) and SingleQualification (Team) were other versions' spellings, joined in their callers (README); stored numbers stay.
}

// Jumper, StartFinishTimes and Fs (StartFinish), Custom and CustomRunTimes (TimeOnly) were other versions' spellings, joined in their callers (README); stored numbers stay.
public enum TimingMode
{
    StartFinish,
    TimeOnly,
    Ranking = 4,
}

public enum CcTagMode
{
    Individual,
}
