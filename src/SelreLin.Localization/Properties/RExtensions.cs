/*
 * Gets the texts of R keys and of three named strings, each looked up by its own name in the
 * manager CustomResourceManager.For gives for R, falling back to that name.
 */
namespace SelreLin.Localization.Properties;

public static class RExtensions
{
    public static string Get(this R key) => CustomResourceManager.Get(key);

    private static string Text(string name) => CustomResourceManager.For(typeof(R)).GetString(name) ?? name;
    public static string Instance_Text_Version => Text(nameof(Instance_Text_Version));
    public static string Instance_Message_LicenseTrialDaysLeft => Text(nameof(Instance_Message_LicenseTrialDaysLeft));
    public static string Person_Text_Email => Text(nameof(Person_Text_Email));
}
