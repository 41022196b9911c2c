/*
 * Builds a server-settings dialog whose first input edits Port, seeded with the caller's default,
 * followed by the hill inputs that the MultiHillDialogVm base adds.
 */
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class HegoServerDialogVm : MultiHillDialogVm
{
    private int _port;

    public HegoServerDialogVm(int defaultPort)
    {
        AddInput(new NumberDialogInput(
            nameof(Port),
            R.HegoServerPort.Get(),
            1L));

        Port = defaultPort;

        AddHillInputs();
    }

    public int Port
    {
        get
        {
            return _port;
        }
        set
        {
            if (_port != value)
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        
        }
    }

}
