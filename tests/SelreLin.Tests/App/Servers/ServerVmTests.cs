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
    public async Task JudgeServerVm_ServesTheCompetitionToTablets_IsAnnouncedOnTheLan_ToggleStopsTheListener()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        f.AddAthlete("A", 7);
        // ServerManager's constructor reads CoreApp (a WPF Application): it gets only the competition state the view model reads
        var manager = (ServerManager)RuntimeHelpers.GetUninitializedObject(typeof(ServerManager));
        typeof(ServerManager).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(manager, ServerStates.Create(f));
        var vm = new JudgeServerVm(manager);
        SetProperty(manager, nameof(manager.JudgeServer), vm);
        SetProperty(manager, nameof(manager.SpeakerServer), new SpeakerServerVm(manager));

        ServerStates.WaitForJudgePort();
        // OnStartAsync's state machine names the WPF dialogs: the start it makes when neither equipment control nor wind is on
        vm.Start(new JudgeServer(manager, new SelreLin.App.Net.JudgeDataProvider(manager.State), null, null, new CancellationTokenSource()));

        using var tablet = new TcpClient("127.0.0.1", 8001) { ReceiveTimeout = 5000 };
        var stream = tablet.GetStream();
        stream.Write("get competition\n"u8);
        var reply = new byte[4096];
        var competition = JudgeObject.FromXml<JudgeCompetition>(Encoding.UTF8.GetString(reply, 0, stream.Read(reply)));
        Assert.Equal(["7"], competition.Competitors.Select(x => x.Bib));
        Assert.Equal([(8001, "selrelin:judge-tcp")], Announced(manager));   // what the LAN discovery answers
        await vm.ToggleAsync();
        Assert.False(vm.Running);
        Assert.Equal(0, tablet.GetStream().Read(new byte[16]));
        Assert.Empty(Announced(manager));
        await manager.State!.ServerHandler.DisposeAsync();
    }

    private static void SetProperty(ServerManager manager, string name, object value) =>
        typeof(ServerManager).GetField($"<{name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(manager, value);

    private static IEnumerable<(int, string)> Announced(ServerManager manager) =>
        ((List<SelreLin.Discovery.ResponseService>)typeof(ServerManager).GetMethod("EnumerateServices", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(manager, null)!)
            .Select(x => (x.Port, x.Type));
}
