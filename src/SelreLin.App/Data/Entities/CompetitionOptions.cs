/*
 * Holds one process-wide instance of the scoring options, copied from the application settings
 * when the instance is created and again on each Sync call. Each Sync then raises Synced so that
 * listeners can reread the values. CurrentWind is the only value set from outside; the others
 * change only through Sync, and the matrix and compact-seconds objects are reloaded in place.
 */
using SelreLin.App.Properties;

namespace SelreLin.App.Data.Entities;

/// <summary>Competition-wide options: the scoring settings as typed values, refreshed from the settings by <see cref="Sync"/>.</summary>
public class CompetitionOptions
{
    public static CompetitionOptions Instance { get; } = new();

    private CompetitionOptions() => Sync();

    public event EventHandler Synced;

    public bool EnableWind { get; private set; }
    public bool EnablePhotoFinish { get; private set; }
    public bool EnableJumpingPointsOverride { get; private set; }
    public bool EnableAdvancedGates { get; private set; }
    public bool EnableCoachRequest { get; private set; }
    public bool EnableQualification { get; private set; }
    public bool AllowNegativePoints { get; private set; }
    public int? MinimumLicenseAge { get; private set; }

    /// <summary>Points of landing values 1..6 (index LandingValue - 1).</summary>
    public decimal[] LandingPoints { get; private set; }
    public decimal KombiFactor { get; private set; }
    /// <summary>Bonus seconds by qualification lap (0 = last) and rank - 1.</summary>
    public int[][] BonusSeconds { get; private set; }
    public KombiFinalMatrix KombiMatrix { get; } = new();
    public CompactSeconds CompactSeconds { get; } = new();

    /// <summary>Wind now measured (m/s); set by the competition state.</summary>
    public decimal? CurrentWind { get; set; }

    public void Sync()
    {
        var s = Settings.Default;
        EnableWind = s.EnableWind;
        EnablePhotoFinish = s.EnablePhotoFinish;
        EnableJumpingPointsOverride = s.EnableJumpingPointsOverride;
        EnableAdvancedGates = s.EnableAdvancedGates;
        EnableCoachRequest = s.EnableCoachRequest;
        EnableQualification = s.EnableQualification;
        AllowNegativePoints = s.AllowNegativePoints;
        MinimumLicenseAge = s.MinimumLicenseAge;
        LandingPoints = [s.LandingPoints1, s.LandingPoints2, s.LandingPoints3, s.LandingPoints4, s.LandingPoints5, s.LandingPoints6];
        KombiFactor = s.KombiFactor;
        // Rows are qualification laps and columns are rank minus one. The first row has four
        // entries and the later rows five, starting with two zeros, so ranks 1 and 2 get no bonus
        // there; for example, BonusSeconds[1][2] is Kombi23.
        BonusSeconds =
        [
            [s.Kombi11, s.Kombi12, s.Kombi13, s.Kombi14],
            [0, 0, s.Kombi23, s.Kombi24, s.Kombi25],
            [0, 0, s.Kombi33, s.Kombi34, s.Kombi35],
        ];
        // The TryLoad results are not checked, so Sync carries on and still raises Synced.
        KombiMatrix.TryLoad(s.KombiMatrix);
        CompactSeconds.TryLoad(s.CompactSeconds);
        Synced?.Invoke(this, EventArgs.Empty);
    }
}
