/*
 * Per-user settings kept by ApplicationSettingsBase. Each property reads and writes the indexer
 * under its own name, with defaults from the attributes.
 */
using System.Configuration;
using SelreLin.Core.ImportExport;

namespace SelreLin.Core.Properties;

/// <summary>Core's user settings (what Settings.settings describes).</summary>
public sealed class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// Synchronized wraps the single instance so that access through Default is synchronized.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting, DefaultSettingValue("")]
    public string Email { get => (string)this[nameof(Email)]; set => this[nameof(Email)] = value; }

    [UserScopedSetting, DefaultSettingValue("Comma")]
    public ValueDelimiter Delimiter { get => (ValueDelimiter)this[nameof(Delimiter)]; set => this[nameof(Delimiter)] = value; }

    /// <summary>
    /// Code page number, where the default 65001 is UTF-8.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("65001")]
    public int Encoding { get => (int)this[nameof(Encoding)]; set => this[nameof(Encoding)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string SessionId { get => (string)this[nameof(SessionId)]; set => this[nameof(SessionId)] = value; }

    /// <summary>
    /// Empty keeps the system culture, because CoreApp sets a culture only when this is not empty.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string Language { get => (string)this[nameof(Language)]; set => this[nameof(Language)] = value; }

    /// <summary>
    /// {0} is filled with the FIS code by Common.ShowFisCompetitor.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("https://www.fis-ski.com/DB/general/athlete-biography.html?sectorcode=JP&fiscode={0}")]
    public string FisCompetitorUrl { get => (string)this[nameof(FisCompetitorUrl)]; set => this[nameof(FisCompetitorUrl)] = value; }
}
