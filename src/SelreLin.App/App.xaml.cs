/*
 * Starts the application by handing the data folder under My Documents, the SQLite connection
 * string and the log file name to the base application, then upgrades saved settings and sets
 * firewall rules. LoadDatabase points the entity models at that connection, converts an older
 * database file when only it exists, and creates the shared entity layer. Any failure there is
 * logged and reported as false.
 */
using SelreLin.App.Business;
using SelreLin.App.Data;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Net;
using Serilog;
using System.Windows;
using System;

namespace SelreLin.App;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    private static string DataDir =>
    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\K-Jump\";

    private static readonly string ConnectionString = "Pooling=False;Data Source=|DataDirectory|K-Jump.sqlite";

    private static string _guid = "34886f42-b85d-4130-9d98-31d7b83f0587";

    public App() : base(_guid, DataDir, ConnectionString, "selrelin.log")
    {
        InitializeComponent();

        SelreLin.App.Properties.Settings.Default.UpgradeIfRequired();
        SetupFirewall();
    }

    protected override bool LoadDatabase()
    {
        try
        {
            KModels.DefaultConnectionString = ConnectionString;
            // an old SQL CE database (K-Jump.sdf) is upgraded once into the SQLite file
            var sqlitePath = Path.Combine(DataDir, "K-Jump.sqlite");
            var oldPath = Path.Combine(DataDir, "K-Jump.sdf");
            if (!File.Exists(sqlitePath) && File.Exists(oldPath))
            {
                MessageBox.Show(R.MsgDatabaseUpgrade.Get());
                // Upgrade returns the path of the converted file, which is copied into place; the
                // existence check above keeps File.Copy from hitting an existing target.
                File.Copy(new UpgradeHelper().Upgrade(oldPath), sqlitePath);
            }

            EntityLayer.SetInstance(new EntityLayer(false));

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Load database");
            return false;
        }
    }

    /// <summary>
    /// Setup firewall rules
    /// </summary>
    private static void SetupFirewall()
    {
        var platform = Environment.Is64BitProcess ? " (x64)" : " (x86)";

        // The older rules are deleted only when adding the new rule reports success, so a failed
        // add leaves them in place.
        if (FirewallService.AddProgramRule("selrelin" + platform))
        {
            FirewallService.DeleteProgramRules("k-jump");
            FirewallService.DeleteProgramRules("k-jump.exe");
        }
    }
}
