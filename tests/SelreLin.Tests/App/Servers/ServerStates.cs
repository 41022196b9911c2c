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

/// <summary>CompetitionState's constructor starts a WPF DispatcherTimer; ServerHandler and the edit listeners hand their work on
/// through the WPF dispatcher; none of it runs on Linux. The state gets the parts its constructor makes (less the timer, the outputs
/// and the listeners' collections), and the events go to the handler's code under the dispatcher hop.</summary>
public static class ServerStates
{
    public static CompetitionState Create(CompetitionFixture f)
    {
        // No constructor runs. Every field not set below stays null or zero, so any member that
        // reads the timer, the outputs or other unset parts fails.
        var state = (CompetitionState)RuntimeHelpers.GetUninitializedObject(typeof(CompetitionState));
        Set(state, nameof(state.EntityLayer), f.Layer);
        Set(state, nameof(state.Competition), f.Competition);
        Set(state, nameof(state.Compute), f.Compute);
        Set(state, nameof(state.JumpEditListener), new JumpEditListener([], f.Compute));
        Set(state, nameof(state.CompetitorEditListener), new CompetitorEditListener([], f.Compute));
        Set(state, nameof(state.LapEditListener), new LapEditListener([], f.Compute));
        // This field has no property. A rename only shows up at run time, as a null from GetField.
        typeof(CompetitionState).GetField("_forejumperCollection", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(state, new ObservableCollection<Jump>());
        Set(state, nameof(state.ServerHandler), new ServerHandler(state));
        // Init runs only once every part above is in place.
        state.Init();
        return state;
    }

    /// <summary>The start lights' constructor starts the state's WPF timer: the live data only listens to their coach requests,
    /// so the state gets a manager that was never constructed.</summary>
    public static void SetIdleStartLights(this CompetitionState state) =>
        Set(state, nameof(state.StartLightsManager), RuntimeHelpers.GetUninitializedObject(typeof(StartLightsManager)));

    /// <summary>What ServerManager.HandleJudgeEvent → ServerHandler.AddJudgeEvent → dispatcher end in.</summary>
    public static void HandleJudgeEvent(this ServerHandler handler, JudgeDataEventArgs e) => Call(handler, "HandleBufferedJudgeEvents", new[] { e });

    /// <summary>What ServerManager.ReceivedTiming → ServerHandler.AddTimingEvent → dispatcher end in.</summary>
    public static void HandleTimingEvent(this ServerHandler handler, SelreLin.Timing.TimingEventArgs e) => Call(handler, "HandleTimingEvents", new[] { e });

    /// <summary>
    /// The private method is found by name and gets its events as one array. An exception it throws
    /// arrives wrapped in a TargetInvocationException.
    /// </summary>
    private static void Call(ServerHandler handler, string method, object events) =>
        typeof(ServerHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(handler, [events]);

    /// <summary>
    /// Writes the backing field of a get-only auto-property, as the property itself has no setter
    /// to call.
    /// </summary>
    private static void Set(CompetitionState state, string property, object value) =>
        typeof(CompetitionState).GetField($"<{property}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(state, value);
}
