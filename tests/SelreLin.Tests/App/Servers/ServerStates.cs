using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Data.Entities;
using SelreLin.App.Net;
using SelreLin.Servers.Types;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.Servers;

/// <summary>CompetitionState's constructor starts a WPF DispatcherTimer and ServerHandler hands its buffered events on through
/// the WPF dispatcher, as do the edit listeners; none runs on Linux. The state gets the parts its constructor makes (less timer,
/// outputs and the listeners' collections), and the
/// events go to the handler's code under the dispatcher hop.</summary>
public static class ServerStates
{
    public static CompetitionState Create(CompetitionFixture f)
    {
        var state = (CompetitionState)RuntimeHelpers.GetUninitializedObject(typeof(CompetitionState));
        Set(state, nameof(state.EntityLayer), f.Layer);
        Set(state, nameof(state.Competition), f.Competition);
        Set(state, nameof(state.Compute), f.Compute);
        Set(state, nameof(state.JumpEditListener), new JumpEditListener([], f.Compute));
        Set(state, nameof(state.CompetitorEditListener), new CompetitorEditListener([], f.Compute));
        Set(state, nameof(state.LapEditListener), new LapEditListener([], f.Compute));
        typeof(CompetitionState).GetField("_forejumperCollection", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(state, new ObservableCollection<Jump>());
        Set(state, nameof(state.ServerHandler), new ServerHandler(state));
        state.Init();
        return state;
    }

    /// <summary>The judge server listens on 8001; the Servers tests may still hold it for a moment.</summary>
    public static void WaitForJudgePort()
    {
        for (var i = 0; i < 40; i++)
        {
            try
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.IPv6Any, 8001);
                probe.Server.DualMode = true;
                probe.Start();
                probe.Stop();
                return;
            }
            catch (System.Net.Sockets.SocketException) { Thread.Sleep(250); }
        }
    }

    /// <summary>What ServerManager.HandleJudgeEvent → ServerHandler.AddJudgeEvent → dispatcher end in.</summary>
    public static void HandleJudgeEvent(this ServerHandler handler, JudgeDataEventArgs e) => Call(handler, "HandleBufferedJudgeEvents", new[] { e });

    /// <summary>What ServerManager.ReceivedTiming → ServerHandler.AddTimingEvent → dispatcher end in.</summary>
    public static void HandleTimingEvent(this ServerHandler handler, SelreLin.Timing.TimingEventArgs e) => Call(handler, "HandleTimingEvents", new[] { e });

    private static void Call(ServerHandler handler, string method, object events) =>
        typeof(ServerHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(handler, [events]);

    private static void Set(CompetitionState state, string property, object value) =>
        typeof(CompetitionState).GetField($"<{property}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(state, value);
}
