/*
 * Drives CSV import and file or CSV export from the desktop UI. Windows Forms dialogs pick the
 * path, and an options dialog shown through InputDialogService picks delimiter and encoding. The
 * actual work goes to an importer or exporter interface, reading through a CsvReader or writing
 * through a CsvWriter. Errors are logged with Serilog and mostly shown in an error dialog. Each
 * public method returns true only after its operation has finished.
 */
using System.IO;
using System.Text;
using System.Windows;
using CsvHelper;
using SelreLin.Core.Data;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.ViewModel;
using SelreLin.Core.ViewModel.Dialogs;
using SelreLin.Lib;
using Serilog;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace SelreLin.Core.ImportExport;

public static class ImportExportDialog
{
    /// <summary>
    /// Wraps an already created importer in a factory so both overloads share one code path.
    /// </summary>
    public static bool ShowCsvImportDialog(ICsvImporter importer, bool showSuccessMessage = true)
    {
        return ShowCsvImportDialog(() => importer, showSuccessMessage);
    }
    
    /// <summary>
    /// Shows a dialog to import records from a csv file.
    /// </summary>
    /// <param name="importerFunc">The function to use to import the records</param>
    /// <param name="showSuccessMessage">If true, show a success message if the import was successful</param>
    /// <returns>True if the import was successful, false if the import failed or was cancelled.</returns>
    public static bool ShowCsvImportDialog(Func<ICsvImporter> importerFunc, bool showSuccessMessage = true)
    {
        try
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Files (*.txt, *.csv, *.tsv)|*.txt; *.csv; *.tsv|All files (*.*)|*.*",
                RestoreDirectory = true
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The factory runs only after a file is chosen, so cancelling never creates an
                    // importer. A null importer ends the import with false and no message.
                    var importer = importerFunc.Invoke();
                    if (importer == null) return false;

                    // The configuration built from the chosen file is applied to the importer and
                    // supplies the delimiter and encoding preselected in the options dialog.
                    var configuration = new FileConfiguration(dialog.FileName);
                    importer.Configure(configuration);

                    var importDialogVm = new ImportDialogVm(configuration.ValueDelimiter, configuration.Encoding);
                    var dialogResult = new InputDialogService().ShowDialog(R.Import.Get(), importDialogVm);
                    if (dialogResult != true) return false;

                    // Replaces the first configuration with the user's delimiter and encoding. The
                    // importer is configured again so the read below uses these choices.
                    configuration = new FileConfiguration(importDialogVm.Delimiter, importDialogVm.Encoding);
                    importer.Configure(configuration);

                    // FileShare.ReadWrite lets the file be read even while another process holds
                    // it open for writing. The three readers are disposed in reverse order when
                    // Import returns or throws.
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader sr = new StreamReader(fs, configuration.Encoding))
                    using (CsvReader csvReader = new CsvReader(sr, configuration, false))
                    {
                        importer.Import(csvReader);
                    }

                    // Success message
                    if (showSuccessMessage)
                        MessageBox.Show(R.MsgImportSuccess.Get(), R.Success.Get());

                    return true;
                }
                catch (Exception e)
                {
                    // Failures after a file was chosen are logged and shown to the user. The outer
                    // catch only logs, for errors raised around the file dialog itself.
                    Log.Error(e, "Import");
                    Common.ShowErrorDialog(e, R.MsgImportError.Get());
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Import");
        }

        return false;
    }

    /// <summary>
    /// Asks for a folder or a file depending on exporter.UseDirectory, then hands the path to the
    /// exporter. Cancelling returns false with no message. Any exception from Export is logged and
    /// shown, and also gives false.
    /// </summary>
    public static bool ShowExportDialog(IFileExporter exporter, string filter = "", bool open = false)
    {
        try
        {
            if (!GetSavePath(exporter.UseDirectory, filter, out var path))
            {
                return false;
            }
            exporter.Export(path);
            if (open)
            {
                // A failure to open the result is only logged, so the export still counts as
                // successful and the success message below is shown.
                try { ProcessUtil.Open(path); }
                catch (Exception e) { Log.Error(e, "Open file"); }
            }
            
            MessageBox.Show(R.MsgExportSuccess.Get(), R.Success.Get());
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Export dialog");
            Common.ShowErrorDialog(e, R.MsgExportError.Get());
            return false;
        }
    }

    /// <summary>
    /// Lets the user choose delimiter and encoding through ExportDialogVm before the save dialog.
    /// Cancelling this first step returns false without asking for a path.
    /// </summary>
    public static bool ShowCsvExportDialog(ICsvExporter exporter)
    {
        var vm = new ExportDialogVm(exporter);
        var dialogResult = new InputDialogService().ShowDialog(R.Export.Get(), vm);
        if (dialogResult != true)
        {
            return false;
        }
        return ShowCsvExportDialog(exporter, vm.Delimiter, vm.Encoding);
    }

    public static bool ShowCsvExportDialog(ICsvExporter exporter, ValueDelimiter delimiter, Encoding encoding)
    {
        try
        {
            // Tab and Comma both offer the .csv filter, and every other delimiter offers .txt. The
            // filter only shapes the save dialog, not the content written.
            var filter = delimiter switch
            {
                ValueDelimiter.Tab => "CSV files (*.csv)|*.csv|All Files (*.*)|*.*",
                ValueDelimiter.Comma => "CSV files (*.csv)|*.csv|All Files (*.*)|*.*",
                _ => "Text files (*.txt)|*.txt|All files (*.*)|*.*"
            };

            if (!GetFileSavePath(filter, out var path))
                return false;

            var configuration = new FileConfiguration(delimiter, encoding);
            exporter.Configure(configuration);
            
            // Passing false for append makes the writer replace any existing file at the path.
            using (StreamWriter sw = new StreamWriter(path, false, configuration.Encoding))
            using (CsvWriter csvWriter = new CsvWriter(sw, configuration, false))
            {
                exporter.Export(csvWriter);
            }
            MessageBox.Show(R.MsgExportSuccess.Get(), R.Success.Get());
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Export dialog");
            Common.ShowErrorDialog(e, R.MsgExportError.Get());
            return false;
        }
    }

    private static bool GetSavePath(bool useDirectory, string filter, out string path)
    {
        // Get a filepath to open or save a result from
        if (useDirectory)
        {
            return GetDirectorySavePath(out path);
        }
        else
        {
            return GetFileSavePath(filter, out path);
        }
    }
    private static bool GetDirectorySavePath(out string path)
    {
        // Path stays empty when the folder dialog is cancelled, so callers must check the returned
        // bool.
        path = string.Empty;
        var folderDialog = new FolderBrowserDialog();
        if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            path = folderDialog.SelectedPath;
            return true;
        }
        return false;
    }

    private static bool GetFileSavePath(string filter, out string path)
    {
        path = string.Empty;
        var saveFileDialog = new SaveFileDialog
        {
            Filter = filter,
            RestoreDirectory = true
        };
        // A chosen path that cannot be opened is refused with an error dialog and returns false
        // with an empty path, like a cancel.
        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            if (TryOpenFile(saveFileDialog.FileName))
            {
                path = saveFileDialog.FileName;
                return true;
            }

            Common.ShowErrorDialog(R.MsgFileUsedError.Get());
        }
        return false;
    }

    // https://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use/937558#937558
    private static bool TryOpenFile(string path)
    {
        // A file that does not exist yet counts as free. An existing file is opened and closed at
        // once with FileMode.Open. Any exception, such as another process holding the file, yields
        // false.
        try
        {
            if (!File.Exists(path)) return true;
            using (FileStream stream = new FileStream(path, FileMode.Open)) { }
            return true;
        }
        catch
        {
            return false;
        }
    }
}
