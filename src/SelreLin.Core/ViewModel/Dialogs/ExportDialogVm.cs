/*
 * Collects the delimiter and text encoding for a CSV export, offering UTF-8, UTF-16 and Latin-1.
 * Values the user picks are saved straight back to the application settings.
 */
using SelreLin.Core.ImportExport;
using SelreLin.Core.Properties;
using System.Text;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.Core.ViewModel.Dialogs;

public class ExportDialogVm : InputDialogVm
{
    private ValueDelimiter _delimiter;
    private Encoding _encoding;

    public ExportDialogVm(ICsvExporter exporter)
    {
        var validEncodings = new[]
        {
            Encoding.UTF8,
            Encoding.Unicode,
            Encoding.Latin1
        };

        // Both inputs are bound by property name, so the nameof arguments must stay in step with
        // the Delimiter and Encoding properties.
        AddInput(new ItemDialogInput(nameof(Delimiter), Properties.R.Delimiter.Get(), typeof(ValueDelimiter)));
        AddInput(new ItemDialogInput(nameof(Encoding), Properties.R.Encoding.Get(), validEncodings, nameof(Encoding.EncodingName)));

        // Defaults set by the exporter take priority over the saved settings. The fields are
        // assigned directly so that building the dialog does not write the settings.
        _delimiter = exporter.DefaultDelimiter ?? Properties.Settings.Default.Delimiter;
        _encoding = exporter.DefaultEncoding ?? Encoding.GetEncoding(Properties.Settings.Default.Encoding);
        // A saved or default encoding outside the offered three falls back to UTF-8, the first
        // entry, so the picker always shows a listed item.
        if (!validEncodings.Contains(_encoding))
        {
            _encoding = validEncodings[0];
        }
    }

    public ValueDelimiter Delimiter
    {
        get => _delimiter;
        set
        {
            if (value != _delimiter)
            {
                _delimiter = value;
                OnPropertyChanged(nameof(Delimiter));
                // Each change is saved at once, so the next export dialog opens with this
                // delimiter.
                Properties.Settings.Default.Delimiter = value;
                Properties.Settings.Default.Save();
            }
        }
    }

    public Encoding Encoding
    {
        get => _encoding;
        set
        {
            if (Equals(_encoding, value))
            {
                return;
            }

            // Encodings are compared by code page. A different instance with the same code page
            // changes neither the field nor the settings, and only the code page number is saved.
            if (value.CodePage != _encoding.CodePage)
            {
                _encoding = value;
                OnPropertyChanged(nameof(Encoding));
                Properties.Settings.Default.Encoding = value.CodePage;
                Properties.Settings.Default.Save();
            }
        }
    }
}
