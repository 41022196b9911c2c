using System.Configuration;

namespace SelreLin.App.Properties;

/// <summary>The app's user settings (Properties/Settings.settings); defaults in the attributes.</summary>
internal sealed partial class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    [UserScopedSetting, DefaultSettingValue("True")] public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableWind { get => (bool)this[nameof(EnableWind)]; set => this[nameof(EnableWind)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableSeeding { get => (bool)this[nameof(EnableSeeding)]; set => this[nameof(EnableSeeding)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableFis { get => (bool)this[nameof(EnableFis)]; set => this[nameof(EnableFis)] = value; }
    [UserScopedSetting, DefaultSettingValue("True")] public bool EnableStartLights { get => (bool)this[nameof(EnableStartLights)]; set => this[nameof(EnableStartLights)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableEwoxx { get => (bool)this[nameof(EnableEwoxx)]; set => this[nameof(EnableEwoxx)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableEquipmentControl { get => (bool)this[nameof(EnableEquipmentControl)]; set => this[nameof(EnableEquipmentControl)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableNetworkDiscovery { get => (bool)this[nameof(EnableNetworkDiscovery)]; set => this[nameof(EnableNetworkDiscovery)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableAutoLiveMessages { get => (bool)this[nameof(EnableAutoLiveMessages)]; set => this[nameof(EnableAutoLiveMessages)] = value; }
    [UserScopedSetting, DefaultSettingValue("10")] public int AutoLiveMessagesTimeout { get => (int)this[nameof(AutoLiveMessagesTimeout)]; set => this[nameof(AutoLiveMessagesTimeout)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool HideTeams { get => (bool)this[nameof(HideTeams)]; set => this[nameof(HideTeams)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool ShortenBirthdates { get => (bool)this[nameof(ShortenBirthdates)]; set => this[nameof(ShortenBirthdates)] = value; }
    [UserScopedSetting, DefaultSettingValue("5")] public double MaxStyleDeduction { get => (double)this[nameof(MaxStyleDeduction)]; set => this[nameof(MaxStyleDeduction)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnablePhotoFinish { get => (bool)this[nameof(EnablePhotoFinish)]; set => this[nameof(EnablePhotoFinish)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableJumpingPointsOverride { get => (bool)this[nameof(EnableJumpingPointsOverride)]; set => this[nameof(EnableJumpingPointsOverride)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableAdvancedGates { get => (bool)this[nameof(EnableAdvancedGates)]; set => this[nameof(EnableAdvancedGates)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableCoachRequest { get => (bool)this[nameof(EnableCoachRequest)]; set => this[nameof(EnableCoachRequest)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EnableQualification { get => (bool)this[nameof(EnableQualification)]; set => this[nameof(EnableQualification)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool AllowNegativePoints { get => (bool)this[nameof(AllowNegativePoints)]; set => this[nameof(AllowNegativePoints)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public int? MinimumLicenseAge { get => (int?)this[nameof(MinimumLicenseAge)]; set => this[nameof(MinimumLicenseAge)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints1 { get => (decimal)this[nameof(LandingPoints1)]; set => this[nameof(LandingPoints1)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints2 { get => (decimal)this[nameof(LandingPoints2)]; set => this[nameof(LandingPoints2)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints3 { get => (decimal)this[nameof(LandingPoints3)]; set => this[nameof(LandingPoints3)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints4 { get => (decimal)this[nameof(LandingPoints4)]; set => this[nameof(LandingPoints4)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints5 { get => (decimal)this[nameof(LandingPoints5)]; set => this[nameof(LandingPoints5)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public decimal LandingPoints6 { get => (decimal)this[nameof(LandingPoints6)]; set => this[nameof(LandingPoints6)] = value; }
    [UserScopedSetting, DefaultSettingValue("1")] public decimal KombiFactor { get => (decimal)this[nameof(KombiFactor)]; set => this[nameof(KombiFactor)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi11 { get => (int)this[nameof(Kombi11)]; set => this[nameof(Kombi11)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi12 { get => (int)this[nameof(Kombi12)]; set => this[nameof(Kombi12)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi13 { get => (int)this[nameof(Kombi13)]; set => this[nameof(Kombi13)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi14 { get => (int)this[nameof(Kombi14)]; set => this[nameof(Kombi14)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi23 { get => (int)this[nameof(Kombi23)]; set => this[nameof(Kombi23)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi24 { get => (int)this[nameof(Kombi24)]; set => this[nameof(Kombi24)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi25 { get => (int)this[nameof(Kombi25)]; set => this[nameof(Kombi25)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi33 { get => (int)this[nameof(Kombi33)]; set => this[nameof(Kombi33)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi34 { get => (int)this[nameof(Kombi34)]; set => this[nameof(Kombi34)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int Kombi35 { get => (int)this[nameof(Kombi35)]; set => this[nameof(Kombi35)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string KombiMatrix { get => (string)this[nameof(KombiMatrix)]; set => this[nameof(KombiMatrix)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string CompactSeconds { get => (string)this[nameof(CompactSeconds)]; set => this[nameof(CompactSeconds)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public int? SpeedMin { get => (int?)this[nameof(SpeedMin)]; set => this[nameof(SpeedMin)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public int? SpeedMax { get => (int?)this[nameof(SpeedMax)]; set => this[nameof(SpeedMax)] = value; }
    [UserScopedSetting] public global::System.Collections.Specialized.StringCollection CopyOptions { get => (global::System.Collections.Specialized.StringCollection)this[nameof(CopyOptions)]; set => this[nameof(CopyOptions)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string GprsSerialNumber { get => (string)this[nameof(GprsSerialNumber)]; set => this[nameof(GprsSerialNumber)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string LimetimeKey { get => (string)this[nameof(LimetimeKey)]; set => this[nameof(LimetimeKey)] = value; }
    [UserScopedSetting, DefaultSettingValue("10")] public int LimetimeUpdateInterval { get => (int)this[nameof(LimetimeUpdateInterval)]; set => this[nameof(LimetimeUpdateInterval)] = value; }
    [UserScopedSetting, DefaultSettingValue("https://www.live-results.example/live/")] public string LiveResultsUrl { get => (string)this[nameof(LiveResultsUrl)]; set => this[nameof(LiveResultsUrl)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string EwoxxHost { get => (string)this[nameof(EwoxxHost)]; set => this[nameof(EwoxxHost)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public ushort EwoxxPort { get => (ushort)this[nameof(EwoxxPort)]; set => this[nameof(EwoxxPort)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool EwoxxLogging { get => (bool)this[nameof(EwoxxLogging)]; set => this[nameof(EwoxxLogging)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string JudgePassword { get => (string)this[nameof(JudgePassword)]; set => this[nameof(JudgePassword)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string WindAddress { get => (string)this[nameof(WindAddress)]; set => this[nameof(WindAddress)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string WindPassword { get => (string)this[nameof(WindPassword)]; set => this[nameof(WindPassword)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string LiveFisPassword { get => (string)this[nameof(LiveFisPassword)]; set => this[nameof(LiveFisPassword)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public int RoundViewIndex { get => (int)this[nameof(RoundViewIndex)]; set => this[nameof(RoundViewIndex)] = value; }
    [UserScopedSetting, DefaultSettingValue("8080")] public int SpeakerServerPort { get => (int)this[nameof(SpeakerServerPort)]; set => this[nameof(SpeakerServerPort)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool StartLightsToggled { get => (bool)this[nameof(StartLightsToggled)]; set => this[nameof(StartLightsToggled)] = value; }
    [UserScopedSetting, DefaultSettingValue("False")] public bool TvToggled { get => (bool)this[nameof(TvToggled)]; set => this[nameof(TvToggled)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string StartLightsPassword { get => (string)this[nameof(StartLightsPassword)]; set => this[nameof(StartLightsPassword)] = value; }
    [UserScopedSetting] public global::SelreLin.Live.Types.StartLights.Config StartLightsConfig { get => (global::SelreLin.Live.Types.StartLights.Config)this[nameof(StartLightsConfig)]; set => this[nameof(StartLightsConfig)] = value; }
    [UserScopedSetting] public global::SelreLin.Live.Types.StartLights.Views StartLightsViews { get => (global::SelreLin.Live.Types.StartLights.Views)this[nameof(StartLightsViews)]; set => this[nameof(StartLightsViews)] = value; }
    [UserScopedSetting] public global::SelreLin.App.Net.ObsConfig ObsConfig { get => (global::SelreLin.App.Net.ObsConfig)this[nameof(ObsConfig)]; set => this[nameof(ObsConfig)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string SwissTimingServerAddress { get => (string)this[nameof(SwissTimingServerAddress)]; set => this[nameof(SwissTimingServerAddress)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public ushort SwissTimingServerPort { get => (ushort)this[nameof(SwissTimingServerPort)]; set => this[nameof(SwissTimingServerPort)] = value; }
    [UserScopedSetting, DefaultSettingValue("0")] public ushort PlcServerPort { get => (ushort)this[nameof(PlcServerPort)]; set => this[nameof(PlcServerPort)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string PlcServerAddress { get => (string)this[nameof(PlcServerAddress)]; set => this[nameof(PlcServerAddress)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string Language { get => (string)this[nameof(Language)]; set => this[nameof(Language)] = value; }
    [UserScopedSetting, DefaultSettingValue("")] public string SessionId { get => (string)this[nameof(SessionId)]; set => this[nameof(SessionId)] = value; }
}
