// Stand-in for the maker's licence service (LicenseManager and what it hands back), which cannot be had.
// No licence or trial is ever active, no feature is granted; nothing here can be switched on.
using Serilog;

namespace SelreLin.Core.Net;

public enum LicenseFeature
{
    Ewoxx,
    IntegratedFis,
    StartLight,
    Tv,
}

public sealed class LicenseInfo
{
    private LicenseInfo() { }
    public bool Active => false;
    public bool Trial => false;
    public bool Expired => false;
    public int DaysLeft => 0;
    public DateTime? StartTime => null;
    public string? HardwareID => null;
    public string? Email => null;
}

public static class LicenseManager
{
    private const string Unavailable = "The licence service is not available in this build";

    public static bool IsLicenseActive => false;
    public static bool IsLicenseTrial => false;
    public static bool IsLicenseExpired => false;
    public static LicenseInfo? CurrentLicense => null;

    public static bool HasFeature(LicenseFeature feature) => false;

    public static void Initialize(WebSession session, bool autoUpdate) => Log.Information(Unavailable);

    public static Task UpdateLicenseAsync() => Task.FromException(new InvalidOperationException(Unavailable));

    public static Task<LicenseInfo> GetTrialLicenseAsync() => Task.FromException<LicenseInfo>(new InvalidOperationException(Unavailable));

    public static Task ActivateLicenseAsync(bool trial) => Task.FromException(new InvalidOperationException(Unavailable));

    public static void SetLicense(LicenseInfo license) => Log.Warning(Unavailable);
}
