/*
 * Carries the settings for one live FIS connection as init-only properties, so every value is
 * fixed once the object initializer finishes.
 */
using SelreLin.App.ImportExport.FIS.Export;

namespace SelreLin.App.ImportExport.FIS.Live;

public class LiveFisSettings
{
    public string? Host { get; init; }
    public int PortJp { get; init; }
    public int PortCc { get; init; }
    public string? Password { get; init; }
    public int Codex { get; init; }
    public FisRaceGender Gender { get; init; }
    public string? Category { get; init; }
    public string? Discipline { get; init; }
}
