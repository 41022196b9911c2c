/*
 * Sets up process-wide state in the constructor, in this order: the static Instance, the data and
 * log directories, the |DataDirectory| substitution, a Serilog file rolled daily with 14 files
 * kept, a single-instance mutex, the saved culture, and the handlers for errors and exit. A second
 * process with the same guid logs a line and exits before the culture or the handlers are set.
 * Derived programs supply LoadDatabase, which code inside this assembly reaches through
 * OpenDatabase.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using SelreLin.Core.ViewModel;
using Serilog;

namespace SelreLin.Core;

/// <summary>
/// Application base of the maker's programs: one instance per guid, Serilog log file, data directory
/// (|DataDirectory| in connection strings), culture from the settings, and the database load after the licence check.
/// </summary>
public abstract class CoreApp : Application
{
    /// <summary>
    /// Owned by the first process from construction until the Exit handler disposes it.
    /// </summary>
    private readonly Mutex _instanceMutex;

    protected CoreApp(string guid, string dataDir, string connectionString, string logFile)
    {
        Instance = this;
        DataDirectory = dataDir;
        ConnectionString = connectionString;
        LogDirectory = Path.Combine(dataDir, "Logs");
        Directory.CreateDirectory(LogDirectory);
        // Lets connection strings that contain |DataDirectory| resolve to dataDir.
        AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
        Log.Logger = new LoggerConfiguration().MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(LogDirectory, logFile), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 14)
            .CreateLogger();

        // initiallyOwned true makes the first process hold the mutex. The Local\ prefix limits the
        // name to the current session.
        _instanceMutex = new Mutex(true, "Local\\" + guid, out var first);
        if (!first)
        {
            Log.Information("Another instance is running");
            Environment.Exit(0);
        }

        var language = SelreLin.Core.Properties.Settings.Default.Language;
        if (!string.IsNullOrEmpty(language))
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(language);
        }
        // WPF elements otherwise format bindings as en-US. OverrideMetadata may be called only
        // once per type, so only one CoreApp may be constructed per process.
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

        DispatcherUnhandledException += (_, e) =>
        {
            Log.Error(e.Exception, "Unhandled");
            Common.ShowErrorDialog(e.Exception);
            // Marking the exception handled keeps the application running after the dialog.
            e.Handled = true;
        };
        Exit += (_, _) =>
        {
            Log.CloseAndFlush();
            _instanceMutex.Dispose();
        };
    }

    /// <summary>
    /// Null until a CoreApp constructor has run.
    /// </summary>
    public static CoreApp Instance { get; private set; } = null!;

    public string DataDirectory { get; }

    public string LogDirectory { get; }

    public string ConnectionString { get; }

    /// <summary>Opens the program's database; false when it cannot be loaded.</summary>
    protected abstract bool LoadDatabase();

    internal bool OpenDatabase() => LoadDatabase();
}
