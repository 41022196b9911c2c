/*
 * Offers the ports from Serial.GetAvailablePorts in a dialog. On confirmation it starts an
 * IccServer with the chosen port, baud rate and unit. A null port is passed as an empty string, so
 * the constructor never receives null from here.
 */
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers;
using System.Threading.Tasks;

namespace SelreLin.App.Net.ViewModel
{
    public class IccServerVm : ServerVm<IccServer>
    {
        public IccServerVm(ServerManager serverManager)
            : base(serverManager)
        {
        }

        protected override Task OnStartAsync()
        {
            var vm = new IccServerDialogVm(Serial.GetAvailablePorts());
            if (new InputDialogService().ShowDialog(RExtensions.Get(R.IccServer), vm) ?? false)
            {
                Start(new IccServer(ServerManager, vm.Port ?? "", vm.BaudRate, vm.Unit));
            }

            return Task.CompletedTask;
        }
    }
}
