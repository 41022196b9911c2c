/*
 * Lets the user pick a serial port from the given names, preselects the first one, and then
 * appends the hill inputs from the base dialog after the port input.
 */
using System.IO.Ports;
using System.Linq;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

using SelreLin.App.Properties;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class SerialEmitServerDialogVm : MultiHillDialogVm
    {
        public SerialEmitServerDialogVm(string[] ports)
        {
            AddInput(new ItemDialogInput(nameof(Port), Resources.Port_78, ports));

            // FirstOrDefault returns null for an empty array, which leaves no port chosen.
            Port = ports.FirstOrDefault();

            AddHillInputs();
        }

        private string port;
        
        public string Port
        {
            get => port;
            set
            {
                if (string.Equals(port, value))
                {
                    return;
                }

                port = value;
                OnPropertyChanged(nameof(Port));
            }
        }
    }
}
