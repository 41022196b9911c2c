/*
 * Collects the delimiter and encoding for a CSV import, starting from values supplied by the
 * caller. Unlike export, choices are not saved to the settings.
 */
using SelreLin.Core.ImportExport;
using SelreLin.Core.Properties;
using System.Text;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.Core.ViewModel.Dialogs;

public class ImportDialogVm : InputDialogVm
{
    private ValueDelimiter _delimiter;
    private Encoding _encoding;

    public ImportDialogVm(ValueDelimiter delimiter, Encoding encoding)
    {
        // The caller's encoding is appended when it is not one of the standard three, so the
        // picker can display the initial value.
        var encodings = new List<Encoding>{ Encoding.UTF8, Encoding.Unicode, Encoding.Latin1 };
        if (!encodings.Contains(encoding))
        {
            encodings.Add(encoding);
        }

        AddInput(new ItemDialogInput(nameof(Delimiter), R.Delimiter.Get(), typeof(ValueDelimiter)));
        AddInput(new ItemDialogInput(nameof(Encoding), R.Encoding.Get(), encodings, nameof(Encoding.EncodingName)));

        // Assigning through the setters, not the fields, raises change notifications for the
        // starting values.
        Delimiter = delimiter;
        Encoding = encoding;
    }

    public ValueDelimiter Delimiter
    {
        get => _delimiter;
        set
        {
            if (_delimiter == value)
            {
                return;
            }

            _delimiter = value;
            OnPropertyChanged(nameof(Delimiter));
        }
    }

    public Encoding Encoding
    {
        get => _encoding;
        set
        {
            // Equals runs first, so setting the current value again raises no notification.
            if (Equals(_encoding, value))
            {
                return;
            }

            _encoding = value;
            OnPropertyChanged(nameof(Encoding));
        }
    }
}
