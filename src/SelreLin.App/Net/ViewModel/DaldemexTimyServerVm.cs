/*
 * Starts a DaldemexTimyServer straight away, with no settings dialog, and returns an already
 * completed task.
 */
using System.Threading.Tasks;
using SelreLin.App.ViewModel;
using SelreLin.Servers;
using SelreLin.Servers.Types;

namespace SelreLin.App.Net.ViewModel;

public class DaldemexTimyServerVm(ServerManager serverManager) : ServerVm<DaldemexTimyServer>(serverManager)
{
    protected override Task OnStartAsync()
    {
        Start(new DaldemexTimyServer(ServerManager));
        return Task.CompletedTask;
    }
}
