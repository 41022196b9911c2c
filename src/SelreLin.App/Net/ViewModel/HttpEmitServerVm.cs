/*
 * Asks for a port with a NumberDialogVm built from 8088, a port label, 1 and ushort.MaxValue. When
 * the user confirms, an HttpEmitServer is started on the entered value. A false or null dialog
 * result starts nothing.
 */
using SelreLin.App.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.Servers;
using System.Threading.Tasks;

namespace SelreLin.App.Net.ViewModel
{
    public class HttpEmitServerVm : ServerVm<HttpEmitServer>
    {
        public HttpEmitServerVm(ServerManager serverManager)
            : base(serverManager)
        {
        }

        protected override Task OnStartAsync()
        {
            var vm = new NumberDialogVm<ushort>(8088, RExtensions.Get(R.Port), 1, ushort.MaxValue);
            if (new InputDialogService().ShowDialog(RExtensions.Get(R.HttpEmitServer), vm) ?? false)
            {
                Start(new HttpEmitServer(ServerManager, vm.Value));
            }

            return Task.CompletedTask;
        }
    }
}
