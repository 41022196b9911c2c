/*
 * Holds the live state of a running competition: the selected round, the jump being worked on, an
 * optional forejump that temporarily takes its place, the lap index and the latest wind reading.
 * The constructor connects the edit listeners, the wind client and entity-removal events, and
 * starts a one-second timer that raises PreTick and then PostTick. Every change of the current
 * jump goes through ReplaceCurrentJump, which saves pending changes and keeps SavedJump and the
 * forejumper collection consistent before CurrentJumpChanged and the static instance event fire. A
 * forejump borrows its gate from the jump it displaced and can copy gate edits back to it. Init
 * computes all results and selects the first round.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using SelreLin.App.Business.Edits;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Net;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.App.Business;

public class CompetitionState : IAsyncDisposable
{
	private static CompetitionState _currentInstance;

	public static event EventHandler<JumpChangedEventArgs> InstanceCurrentJumpChanged;
	public static event EventHandler InstanceCompetitionTypeChanged;
	public static event EventHandler InstanceCombinedFormatChanged;

	public static CompetitionState GetCurrentInstance() => _currentInstance;

	/// <summary>
	/// Raises all three static events even when the instance is null, so static listeners can
	/// refresh against the new instance or clear themselves; the old jump is always reported as
	/// null.
	/// </summary>
	public static void SetCurrentInstance(CompetitionState instance)
	{
		_currentInstance = instance;

		InstanceCurrentJumpChanged?.Invoke(null, new JumpChangedEventArgs(null, instance?.CurrentJump));
		InstanceCompetitionTypeChanged?.Invoke(null, EventArgs.Empty);
		InstanceCombinedFormatChanged?.Invoke(null, EventArgs.Empty);
	}

	private readonly DispatcherTimer _timer;
	/// <summary>
	/// Holds at most one jump, the active forejump: ReplaceCurrentJump removes the first item
	/// before adding one. It is merged with the entity layer's jumps for the JumpEditListener, so
	/// edits to the forejump are reported like any other jump edit.
	/// </summary>
	private readonly ObservableCollection<Jump> _forejumperCollection = [];
	private readonly Competitor _forejumper;

	/// <summary>
	/// Record whether the displaced real jump had no gate or jury gate when the forejump started;
	/// only then are gate edits on the forejump copied back to it.
	/// </summary>
	private bool _applyForejumperGate;
	private bool _applyForejumperJuryGate;

	public CompetitionState(EntityLayer entityLayer, Competition competition, IWindClient windClient)
	{
		// The timer runs on the application dispatcher, so Tick handlers run on the UI thread.
		_timer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher) { Interval = TimeSpan.FromSeconds(1) };
		// One shared competitor backs every forejump; SetForejumper points its Class at the
		// current class each time.
		_forejumper = new Competitor(competition, null, false) { IsForejumper = true };

		EntityLayer = entityLayer;
		Competition = competition;
		Compute = new ComputeContext(competition);
		JumpEditListener = new JumpEditListener(new MultiObservableCollection<Jump>(entityLayer.Jumps, _forejumperCollection), Compute);
		CompetitorEditListener = new CompetitorEditListener(entityLayer.Competitors, Compute);
		LapEditListener = new LapEditListener(entityLayer.Laps, Compute);
		WindClient = windClient;
		ServerHandler = new ServerHandler(this);
		StartLightsManager = new StartLightsManager(this, windClient);
		LiveDataProvider = new LiveDataProvider(this);
		TvDataProvider = new TvDataProvider(this);

		JumpEditListener.Edited += JumpEditListener_Edited;
		WindClient.ReceivedStatus += WindClient_ReceivedStatus;
		entityLayer.RemovingJumps += EntityLayer_RemovingJumps;
		entityLayer.RemovingClasses += EntityLayer_RemovingClasses;

		_timer.Tick += Timer_Tick;
		_timer.Start();
	}

	public EntityLayer EntityLayer { get; }
	public ComputeContext Compute { get; }
	public Competition Competition { get; }
	public JumpEditListener JumpEditListener { get; }
	public CompetitorEditListener CompetitorEditListener { get; }
	public LapEditListener LapEditListener { get; }
	public IWindClient WindClient { get; }
	public ServerHandler ServerHandler { get; }
	public StartLightsManager StartLightsManager { get; }
	public LiveDataProvider LiveDataProvider { get; }
	public TvDataProvider TvDataProvider { get; }

	public Jump CurrentJump { get; private set; }
	public Round CurrentRound { get; private set; }
	public Jump SavedJump { get; private set; }
	public int CurrentLapIndex { get; private set; }
	public WindStatus CurrentWind { get; private set; }
	public Jump SavedOrCurrentJump => SavedJump ?? CurrentJump;
	public Competitor CurrentCompetitor => CurrentJump?.Competitor;
	public Class CurrentClass => CurrentCompetitor?.Class;
	public TeamClass CurrentTeamClass => CurrentCompetitor?.JumpingTeam?.TeamClass;
	public Hill CurrentHill => CurrentClass?.Hill;
	public HillInfo CurrentHillInfo => CurrentCompetitor?.HillInfo;
	public ClassRound CurrentClassRound => CurrentClass?.ClassRounds.FirstOrDefault(x => x.Round == CurrentRound);
	public Competitor PreviousCompetitor => PreviousCompetitorJump?.Competitor;
	public Competitor NextCompetitor => NextCompetitorJump?.Competitor;
	public Jump PreviousCompetitorJump => Compute.Helpers.GetPreviousJump(ValidJumpsOrdered, SavedOrCurrentJump?.Competitor, false);
	/// <summary>
	/// While a forejump is active, the displaced real jump is reported as next, because it has not
	/// been taken yet.
	/// </summary>
	public Jump NextCompetitorJump => SavedJump ?? Compute.Helpers.GetNextJump(ValidJumpsOrdered, CurrentJump?.Competitor, false);
	public IEnumerable<Competitor> ValidCompetitorsOrdered => ValidJumpsOrdered.Select(x => x.Competitor);
	public IEnumerable<Jump> NoFlagValidJumpsOrdered => ValidJumpsOrdered.Where(x => !x.HasFlag());
	public IEnumerable<Competitor> NoFlagValidCompetitorsOrdered => NoFlagValidJumpsOrdered.Select(x => x.Competitor);
	/// <summary>
	/// Empty when no round is selected; otherwise ordered by each jump's computed Order.
	/// </summary>
	public IEnumerable<Jump> ValidJumpsOrdered => CurrentRound != null ? Compute.Helpers.ValidJumps(CurrentRound).OrderBy(x => Compute[x].Order) : [];

	public Jump CurrentStartedJump
	{
		get
		{
			var current = SavedOrCurrentJump;

			// If the selected jump has not been jumped yet, the most recently started jump is the
			// previous competitor's. For example, with jumper 5 waiting, jumper 4's jump is
			// returned, or jumper 5's own jump when there is no previous one.
			return current == null || current.HasJumped() ? current : PreviousCompetitorJump ?? current;
		}
	}

	public event EventHandler<JumpChangedEventArgs> CurrentJumpChanged;
	public event EventHandler CurrentRoundChanged;
	public event EventHandler CurrentLapChanged;
	public event EventHandler CompetitionTypeChanged;
	public event EventHandler CombinedFormatChanged;
	public event EventHandler PreTick;
	public event EventHandler PostTick;
	public event EventHandler<WindStatusEventArgs> CurrentWindChanged;

	public void Init()
	{
		// Results are fully recomputed before a round is selected so that ValidJumpsOrdered can
		// order jumps by computed Order.
		Compute.SetResultRoundLast(Competition.Rounds);
		Compute.Recompute(ComputeMode.All);
		SetCurrentRound(Competition.RoundsOrdered.FirstOrDefault());
		SetCurrentLapIndex(-1);
	}

	public void SetForejumper()
	{
		// A forejump needs a round, so without one nothing changes.
		if (CurrentRound == null)
			return;

		_forejumper.Class = CurrentClass;

		// Read before ReplaceCurrentJump, while CurrentJump is still the real jump.
		_applyForejumperGate = CurrentJump != null && CurrentJump.Gate == null;
		_applyForejumperJuryGate = CurrentJump != null && CurrentJump.JuryGate == null;

		var forejump = new Jump(CurrentRound, _forejumper);
		// Gates are filled in before the swap, while SavedOrCurrentJump still points at the real
		// jump being replaced.
		UpdateForejumperGates(forejump);

		var args = ReplaceCurrentJump(forejump);
		InvokeHandlers(args, CurrentJumpChanged, InstanceCurrentJumpChanged);
	}

	public void UpdateForejumperGates()
	{
		if (CurrentJump?.IsForejump != true)
			return;

		UpdateForejumperGates(CurrentJump);
	}

	private void UpdateForejumperGates(Jump forejump)
	{
		var computed = Compute.GetNull(SavedOrCurrentJump);
		// With a coach request, the jury gate (or its pending value) is copied into the forejump's
		// computed data; otherwise the normal gate is used.
		Computer.UpdateJumpGates(Competition.ActualCoachRequest ? computed?.JuryGateOrPending : computed?.GateOrPending, Compute[forejump], Competition.ActualCoachRequest);
	}

	private void ApplyForejumperGates(Jump forejump)
	{
		// Nothing to copy back to when no real jump was displaced.
		if (SavedJump == null)
			return;

		if (Competition.ActualCoachRequest)
		{
			if (!_applyForejumperJuryGate)
				return;

			SavedJump.JuryGate = forejump.JuryGate;
		}
		else if (_applyForejumperGate)
		{
			SavedJump.Gate = forejump.Gate;
		}

		// The saved jump is recomputed after its gate may have changed.
		Compute.RecomputeByJump(SavedJump);
	}

	public void ResetForejumper()
	{
		if (CurrentJump?.IsForejump != true)
			return;

		// Passing a non-forejump (or null) also clears SavedJump inside ReplaceCurrentJump.
		var args = ReplaceCurrentJump(SavedJump);
		InvokeHandlers(args, CurrentJumpChanged, InstanceCurrentJumpChanged);
	}

	public void SetCurrentCompetitor(Competitor competitor)
	{
		// Selects the competitor's jump in the current round; a null competitor, or one with no
		// jump in this round, clears the selection.
		var args = ReplaceCurrentJump(competitor?.Jumps.FirstOrDefault(x => x.Round == CurrentRound));
		InvokeHandlers(args, CurrentJumpChanged, InstanceCurrentJumpChanged);
	}

	public void SetCurrentRound(Round round)
	{
		CurrentRound = round;

		// CurrentRound must already be set here because NoFlagValidJumpsOrdered reads it; the
		// first unflagged jump becomes current.
		var args = ReplaceCurrentJump(NoFlagValidJumpsOrdered.FirstOrDefault());

		Compute.SetSelectedOrderRound(round);
		CurrentRoundChanged?.Invoke(this, EventArgs.Empty);
		InvokeHandlers(args, CurrentJumpChanged, InstanceCurrentJumpChanged);
	}

	public void SetCurrentLapIndex(int index)
	{
		// Re-setting the same index raises no event.
		if (index == CurrentLapIndex)
			return;

		CurrentLapIndex = index;
		CurrentLapChanged?.Invoke(this, EventArgs.Empty);
	}

	public void SetCompetitionType(CompetitionType type)
	{
		if (type == Competition.Type)
			return;

		Competition.Type = type;
		// Saved before the full recompute so that the computed results match the stored type.
		EntityLayer.SaveChanges();
		Compute.Recompute(ComputeMode.All);
		InvokeHandlers(CompetitionTypeChanged, InstanceCompetitionTypeChanged);
	}

	public void SetCombinedFormat(CombinedFormat combinedFormat)
	{
		if (combinedFormat == Competition.CombinedFormat)
			return;

		Competition.CombinedFormat = combinedFormat;
		// Laps are rebuilt for the new format before saving; the lap index then goes back to -1,
		// as after Init.
		EntityLayer.RefreshCompetitorLaps(Competition);
		EntityLayer.SaveChanges();
		Compute.Recompute(ComputeMode.All);
		SetCurrentLapIndex(-1);
		InvokeHandlers(CombinedFormatChanged, InstanceCombinedFormatChanged);
	}

	private JumpChangedEventArgs ReplaceCurrentJump(Jump jump)
	{
		// Pending edits are saved before the selection moves away from the current jump.
		EntityLayer.SaveChanges();

		// Any previous forejump is dropped, so the collection never holds more than one.
		if (_forejumperCollection.Any())
			_forejumperCollection.RemoveAt(0);

		if (jump?.IsForejump == true)
		{
			// Only a real jump is saved, so switching from one forejump to another keeps the
			// original displaced jump.
			if (CurrentJump?.IsForejump == false)
				SavedJump = CurrentJump;

			_forejumperCollection.Add(jump);
		}
		else
			SavedJump = null;

		var lastJump = CurrentJump;
		CurrentJump = jump;
		return new JumpChangedEventArgs(lastJump, jump);
	}

	private void SetCurrentWind(WindStatus wind)
	{
		CurrentWind = wind;
		UpdateStartLightsWind(wind);
		UpdateToBeatWind(wind);
		UpdateWindStats(wind);
		CurrentWindChanged?.Invoke(this, new WindStatusEventArgs(wind));
	}

	private void UpdateStartLightsWind(WindStatus wind)
	{
		// Lights count as wind-ready only for a reading with its alarm off; a null reading makes
		// them not ready.
		StartLightsManager.WindReady = wind?.Alarm == false;
	}

	private void UpdateToBeatWind(WindStatus wind)
	{
		CompetitionOptions.Instance.CurrentWind = wind?.Tws;
		Compute.UpdateToBeat();
	}

	private void UpdateWindStats(WindStatus wind)
	{
		// Readings without a wind speed are ignored for statistics.
		if (wind?.Tws == null)
			return;

		var windValue = wind.Tws.Value;
		var round = CurrentRound;

		// Statistics stop once the round has ended. Example: readings 1.2 then -0.4 give a sum of
		// 0.8, a count of 2, a minimum of -0.4 and a maximum of 1.2.
		if (round == null || round.HasEnded)
			return;

		round.WindSum += windValue;
		round.WindCount++;
		if (round.WindMin == null || windValue < round.WindMin)
			round.WindMin = windValue;
		if (round.WindMax == null || windValue > round.WindMax)
			round.WindMax = windValue;
	}

	public void ResetClassResults(ClassRound classRound)
	{
		// The resets run inside an AutoContext scope over the entity layer, which ends before the
		// full recomputation.
		using (new AutoContext(EntityLayer))
		{
			foreach (var jump in classRound.Jumps)
				jump.Reset();
		}

		Compute.Recompute(ComputeMode.All);
	}

	public void SetIsHandlingServer(bool value)
	{
		JumpEditListener.SetIsHandlingServer(value);
		CompetitorEditListener.SetIsHandlingServer(value);
		LapEditListener.SetIsHandlingServer(value);
	}

	public void RestartTimer()
	{
		// Restarting delays the next Tick by a full interval; PostTick is raised at once instead,
		// and its exceptions are logged rather than thrown.
		_timer.Stop();
		_timer.Start();

		try
		{
			PostTick?.Invoke(this, EventArgs.Empty);
		}
		catch (Exception e)
		{
			Log.Error(e, nameof(PostTick));
		}
	}

	private void InvokeHandlers(params EventHandler[] handlers)
	{
		foreach (var handler in handlers)
			handler?.Invoke(this, EventArgs.Empty);
	}

	private void InvokeHandlers<T>(T args, params EventHandler<T>[] handlers)
	{
		foreach (var handler in handlers)
			handler?.Invoke(this, args);
	}

	/// <summary>
	/// If the current or displaced jump is removed, the selection is cleared; this also ends an
	/// active forejump.
	/// </summary>
	private void EntityLayer_RemovingJumps(object sender, EntitiesEventArgs<Jump> e)
	{
		if (CurrentJump != null && e.Items.Any(x => x.Id == CurrentJump.Id))
			SetCurrentCompetitor(null);

		if (SavedJump != null && e.Items.Any(x => x.Id == SavedJump.Id))
			SetCurrentCompetitor(null);
	}

	private void EntityLayer_RemovingClasses(object sender, EntitiesEventArgs<Class> e)
	{
		if (_forejumper.Class == null)
			return;

		// Clears the forejumper's class when that class is removed, matching by Id.
		if (e.Items.Any(x => x.Id == _forejumper.Class.Id))
			_forejumper.Class = null;
	}

	private void Timer_Tick(object source, EventArgs e)
	{
		// Each event has its own try block, so a failing PreTick handler does not stop PostTick.
		try
		{
			PreTick?.Invoke(this, e);
		}
		catch (Exception ex)
		{
			Log.Error(ex, nameof(PreTick));
		}

		try
		{
			PostTick?.Invoke(this, e);
		}
		catch (Exception ex)
		{
			Log.Error(ex, nameof(PostTick));
		}
	}

	private void JumpEditListener_Edited(object sender, TypedEditEventArgs<Jump> e)
	{
		// Only edits to the active forejump are handled here.
		if (CurrentJump?.IsForejump != true)
			return;

		if (!e.EditsMap.TryGetValue(CurrentJump, out var edit))
			return;

		// Wind flags are updated on any edit to the forejump.
		edit.Item.UpdateWindFlags();

		if (!edit.Has(PropertyName.Gate, PropertyName.JuryGate))
			return;

		// A gate change is first copied to the displaced jump; then the forejump's gates are
		// refreshed from that jump's recomputed values.
		ApplyForejumperGates(edit.Item);
		UpdateForejumperGates(edit.Item);
	}

	private void WindClient_ReceivedStatus(object sender, WindStatusEventArgs e)
	{
		SetCurrentWind(e.Status);
	}

	public async ValueTask DisposeAsync()
	{
		// The timer is unhooked and stopped first so that no tick runs while the other parts are
		// disposed.
		_timer.Tick -= Timer_Tick;
		_timer.Stop();

		WindClient.ReceivedStatus -= WindClient_ReceivedStatus;
		EntityLayer.RemovingJumps -= EntityLayer_RemovingJumps;
		EntityLayer.RemovingClasses -= EntityLayer_RemovingClasses;
		JumpEditListener.Edited -= JumpEditListener_Edited;
		JumpEditListener.Dispose();
		CompetitorEditListener.Dispose();
		LapEditListener.Dispose();
		StartLightsManager.Dispose();
		await LiveDataProvider.DisposeAsync();
		await ServerHandler.DisposeAsync();
	}
}
