using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using SelreLin.App.Net.ViewModel;
using SelreLin.App.ViewModel;
using SelreLin.Core.Data;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.Servers;

[Collection("KModels database")]
public class ServerVmTests
{
    [Fact]
    public async Task JudgeServerVmToggle_ServesTheCompetitionToTablets_AndStopsTheListener()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        f.AddAthlete("A", 7);
        // ServerManager's constructor reads CoreApp (a WPF Application): it gets only the competition state the view model reads
        var manager = (ServerManager)RuntimeHelpers.GetUninitializedObject(typeof(ServerManager));
        typeof(ServerManager).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(manager, ServerStates.Create(f));
        var vm = new JudgeServerVm(manager);

        ServerStates.WaitForJudgePort();
        // OnStartAsync's state machine names the WPF dialogs: the start it makes when neither equipment control nor wind is on
        vm.Start(new JudgeServer(manager, new SelreLin.App.Net.JudgeDataProvider(manager.State), null, null, new CancellationTokenSource()));

        using var tablet = new TcpClient("127.0.0.1", 8001) { ReceiveTimeout = 5000 };
        var stream = tablet.GetStream();
        stream.Write("get competition\n"u8);
        var reply = new byte[4096];
        var competition = JudgeObject.FromXml<JudgeCompetition>(Encoding.UTF8.GetString(reply, 0, stream.Read(reply)));
        Assert.Equal(["7"], competition.Competitors.Select(x => x.Bib));
        await vm.ToggleAsync();
        Assert.False(vm.Running);
        Assert.Equal(0, tablet.GetStream().Read(new byte[16]));
        await manager.State!.ServerHandler.DisposeAsync();
    }
}
