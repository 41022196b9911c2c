/*
 * Shows a settings dialog for a HegoServer. When the user confirms it, a server is built from the
 * entered port and two hill IDs and handed to the inherited Start.
 */
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers;
using System.Threading.Tasks;

namespace SelreLin.App.Net.ViewModel
{
    public class HegoServerVm : ServerVm<HegoServer>
    {
        public HegoServerVm(ServerManager serverManager)
            : base(serverManager)
        {
        }

        protected override Task OnStartAsync()
        {
            var vm = new HegoServerDialogVm(3123);
            // Only an explicit true counts as confirmation; false or null from the dialog starts
            // nothing.
            if (new InputDialogService().ShowDialog(RExtensions.Get(R.HegoServer), vm) ?? false)
            {
                Start(new HegoServer(ServerManager, vm.Port, new int?[] { vm.HillId1, vm.HillId2 }));
            }

            return Task.CompletedTask;
        }
    }
}
