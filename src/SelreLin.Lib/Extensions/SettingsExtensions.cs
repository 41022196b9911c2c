/*
 * Prepares user application settings at startup. It first checks that the per-user config can be
 * loaded, deleting a broken file and reloading the settings. It then runs a one-time upgrade from
 * an earlier version's settings.
 */
using System.Configuration;
using System.Diagnostics;
using Serilog;

namespace SelreLin.Lib.Extensions;

public static class SettingsExtensions
{
    /// <summary>
    /// AttemptOpen runs first so that Upgrade reads UpgradeRequired from a loadable configuration.
    /// </summary>
    public static void UpgradeIfRequired(this ApplicationSettingsBase settings)
    {
        AttemptOpen(settings);
        Upgrade(settings);
    }

    private static void AttemptOpen(ApplicationSettingsBase settings)
    {
        try
        {
            _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
        }
        catch (ConfigurationErrorsException ex)
        {
            Log.Error(ex, "Could not load application configuration");

            var filename = ex.Filename;
            if (File.Exists(filename))
            {
                Log.Warning(ex, "Resetting application config");

                File.Delete(filename);
                settings.Reload();
            }
            else
            {
                Log.Error("Config file does not exist {Filename}", filename);
                // With no file to delete, the settings cannot be repaired, so the process is
                // ended.
                Process.GetCurrentProcess().Kill();
            }
        }
    }

    private static void Upgrade(ApplicationSettingsBase settings)
    {
        if ((bool?)settings["UpgradeRequired"] == true)
        {
            settings.Upgrade();
            // Clearing and saving the flag makes later starts skip the upgrade.
            settings["UpgradeRequired"] = false;
            settings.Save();
        }
    }
}
