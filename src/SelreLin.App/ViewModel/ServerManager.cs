/*
 * Ties the app's network servers, clients and timing devices to one active CompetitionState.
 * SetStateAsync swaps that state under the ReloadLock writer lock: it detaches handlers from the
 * old state, stops the competition-bound servers and attaches handlers to the new state. State
 * events (ticks, type and format changes, current-jump changes, jump edits) fan out to speaker TV
 * output, judge broadcasts, wind requests, the ObsClient trigger and live messages. Judge and
 * timing events flow the other way, into State.ServerHandler. Timing devices are added,
 * reconfigured and removed through dialogs, and DisposeAsync clears the state and stops the
 * servers.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Data.Entities;
using SelreLin.App.Net;
using SelreLin.App.Net.Live;
using SelreLin.App.Net.ViewModel;
using SelreLin.App.Properties;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core;
using SelreLin.Core.Data;
using SelreLin.Core.Net;
using SelreLin.Core.Timing;
using SelreLin.Discovery;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using SelreLin.Timing;
using SelreLin.Timing.Devices;
using Nito.AsyncEx;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace SelreLin.App.ViewModel;

public partial class ServerManager : PropertyChangedBase, IServerHandler, IAsyncDisposable
{
	/// <summary>
	/// Supplies the Rounds and Classes lists offered by the stream list dialog.
	/// </summary>
	private readonly EntityRepository _vmRepo;

	/// <summary>
	/// Started in the constructor only when the setting is on, toggled by
	/// ToggleNetworkDiscoveryAsync and stopped in DisposeAsync.
	/// </summary>
	private readonly DiscoveryServer _discoveryServer;

	private CompetitionState? _state;

	/// <summary>
	/// SetStateAsync holds the writer side of this lock while swapping State, unless force is
	/// passed.
	/// </summary>
	public AsyncReaderWriterLock ReloadLock { get; } = new();

	public ServerManager(EntityRepository vmRepo, WebSession session)
	{
		_vmRepo = vmRepo;
		// Hands over a callback rather than a list, so the discovery server can ask
		// EnumerateServices for the current services whenever it needs them.
		_discoveryServer = new(EnumerateServices);
		Session = session;
		ServerLogging.LogDirectory = CoreApp.Instance.LogDirectory;
		// Process-wide ServicePointManager setting, so it affects every HTTP client in the app
		// that uses it, not only these servers.
		ServicePointManager.DefaultConnectionLimit = 10000;
		// Every server view model gets this manager. They are all built before discovery can start
		// below, because EnumerateServices reads JudgeServer and SpeakerServer.
		LiveFisServer = new(this);
		EwoxxClient = new(this);
		SpeakerServer = new(this);
		LiveTicker = new(this);
		JudgeServer = new(this);
		SwissTimingServer = new(this);
		HegoServer = new(this);
		SerialEmitServer = new(this);
		HttpEmitServer = new(this);
		IccServer = new(this);
		DaldemexS3Server = new(this);
		DaldemexTimyServer = new(this);
		PlcServer = new(this);
		ObsClient = new(this);

		TimingDevices = new();

		if (Settings.Default.EnableNetworkDiscovery)
		{
			_discoveryServer.StartInitial();
		}
	}

	public WebSession Session { get; }

	public LiveFisServerVm LiveFisServer { get; }

	public EwoxxClientVm EwoxxClient { get; }

	public SpeakerServerVm SpeakerServer { get; }

	public LiveTickerVm LiveTicker { get; }

	public JudgeServerVm JudgeServer { get; }

	public SwissTimingServerVm SwissTimingServer { get; }

	public HegoServerVm HegoServer { get; }

	public SerialEmitServerVm SerialEmitServer { get; }

	public HttpEmitServerVm HttpEmitServer { get; }

	public IccServerVm IccServer { get; }

	public DaldemexS3ServerVm DaldemexS3Server { get; }

	public DaldemexTimyServerVm DaldemexTimyServer { get; }

	public PlcServerVm PlcServer { get; }

	public ObsClientVm ObsClient { get; }

	public ObservableCollection<TimingDeviceVmBase> TimingDevices { get; }

	/// <summary>
	/// A change raises notifications for every property and command here that reads State, so
	/// bindings re-query them. Assigning an equal value returns early with no notifications.
	/// </summary>
	public CompetitionState? State
	{
		get => _state;
		private set
		{
			if (Equals(_state, value)) { return; }
			_state = value;
			OnPropertyChanged(nameof(CurrentLiveMessage));
			OnPropertyChanged(nameof(CurrentStreamRound));
			OnPropertyChanged(nameof(StreamListsEdited));
			OnPropertyChanged(nameof(EditStreamListsCommand));
			OnPropertyChanged(nameof(CurrentStreamClasses));
			OnPropertyChanged(nameof(ShowStreamMessage));
			OnPropertyChanged(nameof(SetLiveMessageCommand));
			OnPropertyChanged(nameof(EditLiveSettingsCommand));
			OnPropertyChanged(nameof(AddTimingDeviceCommand));
			OnPropertyChanged(nameof(RemoveTimingDeviceConfirmationCommand));
			OnPropertyChanged(nameof(State));
		}
	}

	/// <summary>
	/// Reads and writes message 1 of the live control info. With no state the getter returns null,
	/// and the setter only raises the notification.
	/// </summary>
	public string? CurrentLiveMessage
	{
		get => State?.LiveDataProvider.ControlInfo.Message1?.Text;
		set
		{
			if (string.Equals(CurrentLiveMessage, value)) { return; }
			State?.LiveDataProvider.ControlInfo.SetMessage1(value);
			OnPropertyChanged(nameof(CurrentLiveMessage));
		}
	}

	/// <summary>
	/// With State null the assigned round is dropped, but the notifications still fire and the
	/// getter keeps returning null.
	/// </summary>
	public RoundVm? CurrentStreamRound
	{
		get => State?.LiveDataProvider.ControlInfo.StreamListRound;
		set
		{
			if (Equals(CurrentStreamRound, value)) { return; }
			if (State is not null) { State.LiveDataProvider.ControlInfo.StreamListRound = value; }
			OnPropertyChanged(nameof(StreamListsEdited));
			OnPropertyChanged(nameof(EditStreamListsCommand));
			OnPropertyChanged(nameof(CurrentStreamRound));
		}
	}

	/// <summary>
	/// An empty array means all classes, since EditStreamLists stores [] in that case. Equals
	/// compares arrays by reference, so a new array with the same contents still counts as a
	/// change.
	/// </summary>
	public ClassVm[] CurrentStreamClasses
	{
		get => State?.LiveDataProvider.ControlInfo.StreamListClasses ?? [];
		set
		{
			if (Equals(CurrentStreamClasses, value)) { return; }
			if (State is not null) { State.LiveDataProvider.ControlInfo.StreamListClasses = value; }
			OnPropertyChanged(nameof(StreamListsEdited));
			OnPropertyChanged(nameof(EditStreamListsCommand));
			OnPropertyChanged(nameof(CurrentStreamClasses));
		}
	}

	public bool ShowStreamMessage
	{
		get => State?.LiveDataProvider.ControlInfo.MessageStreamOverlay ?? false;
		set
		{
			if (ShowStreamMessage == value) { return; }
			if (State is not null) { State.LiveDataProvider.ControlInfo.MessageStreamOverlay = value; }
			OnPropertyChanged(nameof(ShowStreamMessage));
		}
	}

	/// <summary>
	/// False only when no round is set and the class array is empty. For example, a null round with
	/// [] gives false, and a null round with one class gives true.
	/// </summary>
	public bool StreamListsEdited => CurrentStreamRound is not null || CurrentStreamClasses.Length != 0;

	/// <summary>
	/// Forwards to the current state's server handler. Without a state the event is logged at
	/// verbose level and dropped. Failures are logged and not rethrown to the sender.
	/// </summary>
	public void HandleJudgeEvent(JudgeDataEventArgs e)
	{
		var server = State?.ServerHandler;
		if (server is null)
		{
			Log.Verbose("Ignoring {Type}", e.Type);
			return;
		}

		try
		{
			Log.Verbose("Received {Type}", e.Type);
			server.AddJudgeEvent(e);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Add judge event");
		}
	}

	/// <summary>
	/// With force the swap runs without taking ReloadLock, which is how DisposeAsync calls it.
	/// </summary>
	public async Task SetStateAsync(CompetitionState? state, bool force = false)
	{
		if (force)
		{
			await SetStateLockedAsync(state);
			return;
		}

		using (await ReloadLock.WriterLockAsync())
		{
			await SetStateLockedAsync(state);
		}
	}

	/// <summary>
	/// Handlers are detached before State is cleared, so the old state can no longer reach this
	/// manager. The new state is assigned before its handlers are attached, so handlers that check
	/// State see it.
	/// </summary>
	private async Task SetStateLockedAsync(CompetitionState? state)
	{
		if (State is not null)
		{
			State.JumpEditListener.Edited -= State_JumpEdited;
			State.CurrentJumpChanged -= State_CurrentJumpChanged;
			State.CombinedFormatChanged -= State_CombinedFormatChanged;
			State.CompetitionTypeChanged -= State_CompetitionTypeChanged;
			State.PostTick -= State_PostTick;
			// Clearing State before unloading means bindings and state-checking handlers see no
			// competition while the servers stop.
			State = null;
			await UnloadCompetitionSpecificAsync();
		}

		State = state;

		if (state is not null)
		{
			state.PostTick += State_PostTick;
			state.CompetitionTypeChanged += State_CompetitionTypeChanged;
			state.CombinedFormatChanged += State_CombinedFormatChanged;
			state.CurrentJumpChanged += State_CurrentJumpChanged;
			state.JumpEditListener.Edited += State_JumpEdited;
		}
	}

	/// <summary>
	/// Stops only the servers tied to a competition. The timing, emit and other device servers keep
	/// running across state changes and are stopped in DisposeAsync.
	/// </summary>
	private async Task UnloadCompetitionSpecificAsync()
	{
		LiveTicker.SetCompetition(null);
		LiveFisServer.Reset();
		EwoxxClient.ClearLog();

		// The five stops run concurrently, and the method waits for all of them.
		await Task.WhenAll(LiveTicker.TryStopAsync(), LiveFisServer.TryStopAsync(), SpeakerServer.TryStopAsync(), JudgeServer.TryStopAsync(), EwoxxClient.TryStopAsync());
	}

	public async ValueTask DisposeAsync()
	{
		await SetStateAsync(null, true);
		// Stops discovery and the servers that outlive a single competition, after the state has
		// been cleared.
		await Task.WhenAll(_discoveryServer.StopAsync(), SwissTimingServer.TryStopAsync(), HegoServer.TryStopAsync(), HttpEmitServer.TryStopAsync(), IccServer.TryStopAsync(), DaldemexS3Server.TryStopAsync(), DaldemexTimyServer.TryStopAsync(), PlcServer.TryStopAsync(), SerialEmitServer.TryStopAsync(), ObsClient.TryStopAsync());
		// Devices are removed last. This stops each device and detaches its timing handler.
		ClearTimingDevices();
	}

	[RelayCommand]
	private async Task ToggleNetworkDiscoveryAsync()
	{
		// The flipped value is saved before the server is started or stopped, so the choice
		// persists even if that call fails.
		Settings.Default.EnableNetworkDiscovery = !Settings.Default.EnableNetworkDiscovery;
		Settings.Default.Save();

		if (Settings.Default.EnableNetworkDiscovery)
		{
			await _discoveryServer.StartAsync();
		}
		else
		{
			await _discoveryServer.StopAsync();
		}
	}

	/// <summary>
	/// Only the judge and speaker servers add services to the list that discovery returns.
	/// </summary>
	private List<ResponseService> EnumerateServices()
	{
		List<ResponseService> services = [];
		JudgeServer.EnumerateServices(services);
		SpeakerServer.EnumerateServices(services);
		return services;
	}

	[RelayCommand]
	private void EditStreamLists()
	{
		// Does nothing without a state. A cancelled dialog leaves the round and classes unchanged.
		if (State is null) { return; }

		InputDialogService dialogService = new();
		StreamListsDialogVm vm = new(State.Competition.EnableTeams, CurrentStreamRound, CurrentStreamClasses, _vmRepo.Rounds, _vmRepo.Classes);
		if (dialogService.ShowDialog(R.DialogTitle_StreamListsSettings.Get(), vm) == true)
		{
			CurrentStreamRound = vm.SelectedRound;
			// Choosing all classes is stored as an empty array rather than the full list.
			if (vm.GetAllSelected())
			{
				CurrentStreamClasses = [];
			}
			else
			{
				CurrentStreamClasses = vm.GetSelectedClasses();
			}
		}
	}

	[RelayCommand]
	private void SetLiveMessage()
	{
		// The dialog is prefilled with the current message 1. The message is written only when the
		// dialog is confirmed.
		if (State is null) { return; }

		LiveMessageDialogService dialogService = new();
		LiveMessageDialogVm vm = new(State.LiveDataProvider.ControlInfo.Message1?.Text);
		if (dialogService.ShowDialog(R.DialogTitle_LiveMessage.Get(), vm) == true)
		{
			CurrentLiveMessage = vm.Message;
		}
	}

	[RelayCommand]
	private void EditLiveSettings()
	{
		if (State is null) { return; }

		// The cross-country class selection applies only to Combined competitions, and the class
		// IDs are written back only in that case.
		var isCrossCountry = State.Competition.Type == CompetitionType.Combined;

		InputDialogService dialogService = new();
		// ClearLiveMessage2 is passed in so the dialog can clear message 2 itself.
		LiveSettingsDialogVm vm = new(isCrossCountry, State.Competition.EnableTeams, State.LiveDataProvider.ControlInfo.CrossCountryClassIds, Settings.Default.EnableAutoLiveMessages, Settings.Default.AutoLiveMessagesTimeout, ClearLiveMessage2);
		if (dialogService.ShowDialog(R.DialogTitle_LiveSettings.Get(), vm) == true)
		{
			Settings.Default.EnableAutoLiveMessages = vm.AutoMessages;
			Settings.Default.AutoLiveMessagesTimeout = vm.AutoTimeout;
			Settings.Default.Save();

			LiveControlInfo controlInfo = State.LiveDataProvider.ControlInfo;
			if (isCrossCountry)
			{
				controlInfo.CrossCountryClassIds = vm.GetSelectedClassIds();
			}

			// Turning automatic messages off also clears any pending message 2.
			if (!vm.AutoMessages)
			{
				ClearLiveMessage2();
			}
		}
	}

	private void ClearLiveMessage2()
	{
		LiveControlInfo? controlInfo = State?.LiveDataProvider.ControlInfo;
		controlInfo?.SetMessage2(null);
	}

	/// <summary>
	/// Copies the competition start time into the device's custom properties under the
	/// DataStartTime key. Without a state the property is left unset.
	/// </summary>
	public void SetTimingDeviceProperties(TimingDeviceVmBase deviceVm)
	{
		if (State is null) { return; }

		deviceVm.CustomProperties[nameof(TimingDevice.DataStartTime)] = State.Competition.StartTime;
	}

	[RelayCommand]
	private void AddTimingDevice()
	{
		// A confirmed device is registered and then connected at once. Any failure in the dialog,
		// creation or connect is logged and shown to the user.
		try
		{
			TimingDeviceVmBase? deviceVm = ShowTimingDeviceDialog();
			if (deviceVm is not null)
			{
				AddTimingDevice(deviceVm);
				deviceVm.Connect(true);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Add timing device");
			DialogUtils.ShowErrorDialog(ex, R.DialogTitle_AddDevice.Get());
		}
	}

	[RelayCommand]
	private void RemoveTimingDeviceConfirmation(TimingDeviceVmBase? deviceVm)
	{
		if (deviceVm is null) { return; }

		try
		{
			// The device is removed only on an explicit Yes.
			if (MessageBox.Show(R.Question_DeleteTimingDevice.Get(), R.ErrorMsg_DeviceDelete.Get(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				RemoveTimingDevice(deviceVm);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Remove timing device");
			DialogUtils.ShowErrorDialog(ex, R.ErrorMsg_DeviceDelete.Get());
		}
	}

	/// <summary>
	/// Iterates over a ToArray snapshot because RemoveTimingDevice removes items from
	/// TimingDevices. An exception stops the loop, leaving the remaining devices in place.
	/// </summary>
	private void ClearTimingDevices()
	{
		try
		{
			foreach (TimingDeviceVmBase deviceVm in TimingDevices.ToArray())
			{
				RemoveTimingDevice(deviceVm);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Clear timing device");
		}
	}

	/// <summary>
	/// Reconfiguring replaces the view model: the old one is stopped and removed, and the new one
	/// is added. The new device is reconnected only if the old one was connected, and a cancelled
	/// dialog leaves the old device untouched.
	/// </summary>
	private void ConfigureTimingDevice(TimingDeviceVmBase deviceVm)
	{
		try
		{
			var wasRunning = deviceVm.Connected;

			TimingDeviceVmBase? newDeviceVm = ShowTimingDeviceDialog(deviceVm);
			if (newDeviceVm is not null)
			{
				RemoveTimingDevice(deviceVm);
				AddTimingDevice(newDeviceVm);

				if (wasRunning)
				{
					newDeviceVm.Connect(true);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Configure device");
		}
	}

	/// <summary>
	/// The remove and configure actions capture this device, so UI buttons route back here, with
	/// removal going through the confirmation prompt.
	/// </summary>
	private void AddTimingDevice(TimingDeviceVmBase deviceVm)
	{
		SetTimingDeviceProperties(deviceVm);
		deviceVm.RemoveAction = () => RemoveTimingDeviceConfirmation(deviceVm);
		deviceVm.ConfigureAction = () => ConfigureTimingDevice(deviceVm);

		deviceVm.TimingDevice.OnTiming += ReceivedTiming;
		TimingDevices.Add(deviceVm);
	}

	/// <summary>
	/// Same routing as HandleJudgeEvent, but for device timing events: dropped without a state, and
	/// failures logged.
	/// </summary>
	private void ReceivedTiming(object? sender, TimingEventArgs e)
	{
		var server = State?.ServerHandler;
		if (server is null)
		{
			Log.Verbose("Ignoring {Type}", e.Type);
			return;
		}

		try
		{
			Log.Verbose("Received {Type}", e.Type);
			server.AddTimingEvent(e);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Add timing event");
		}
	}

	private void RemoveTimingDevice(TimingDeviceVmBase deviceVm)
	{
		// The membership guard makes a second removal a no-op, so the handler is never detached
		// twice and Stop is not called on a device that is no longer listed.
		if (!TimingDevices.Contains(deviceVm)) { return; }

		deviceVm.TimingDevice.Stop();
		deviceVm.TimingDevice.OnTiming -= ReceivedTiming;
		TimingDevices.Remove(deviceVm);
	}

	private TimingDeviceVmBase? ShowTimingDeviceDialog(TimingDeviceVmBase? deviceVm = null)
	{
		InputDialogService dialogService = new();
		// The dialog offers these five device types. The saved GPRS and Limetime settings prefill
		// it.
		TimingDeviceDialogVm vm = new(
			typeof(EmitEcb1),
			typeof(EmitEts1),
			typeof(EmitEts1Gprs),
			typeof(EmitEtr3),
			typeof(LimetimeDevice)
		)
		{
			GprsSerialNumber = Settings.Default.GprsSerialNumber,
			LimetimeKey = Settings.Default.LimetimeKey,
			LimetimeUpdateInterval = Settings.Default.LimetimeUpdateInterval,
		};

		if (deviceVm is not null)
		{
			vm.LoadDeviceConfig(deviceVm);
		}

		var title = deviceVm is null ? R.DialogTitle_AddDevice.Get() : R.DialogTitle_LiveSettings.Get();
		// On confirm, the dialog values are saved before the device view model is created. A
		// cancel returns null.
		if (dialogService.ShowDialog(title, vm) == true)
		{
			Settings.Default.GprsSerialNumber = vm.GprsSerialNumber;
			Settings.Default.LimetimeKey = vm.LimetimeKey;
			Settings.Default.LimetimeUpdateInterval = vm.LimetimeUpdateInterval;
			Settings.Default.Save();

			return vm.CreateDeviceVm();
		}

		return null;
	}

	/// <summary>
	/// Tick updates are sent only when TV is enabled. The flags follow the order used in
	/// HandleJumpEditTv (results, competition, gate, speed, distance), so a tick sends the gate
	/// flag alone.
	/// </summary>
	private void State_PostTick(object? sender, EventArgs e)
	{
		if (State is null) { return; }

		if (SpeakerServer.EnableTv)
		{
			SpeakerServer.SendTv(false, false, true, false, false);
		}
	}

	private void State_CompetitionTypeChanged(object? sender, EventArgs e)
	{
		// Sends only the competition flag, and does not check EnableTv.
		SpeakerServer.SendTv(false, true, false, false, false);
	}

	private void State_CombinedFormatChanged(object? sender, EventArgs e)
	{
		SpeakerServer.SendTv(false, true, false, false, false);
	}

	private void State_CurrentJumpChanged(object? sender, JumpChangedEventArgs e)
	{
		// The judge broadcast goes out first, and always. The TV update with the results,
		// competition and gate flags follows only when TV is enabled.
		JudgeServer.BroadcastJudgeCompetitor();

		if (SpeakerServer.EnableTv)
		{
			SpeakerServer.SendTv(true, true, true, false, false);
		}
	}

	private void State_JumpEdited(object? sender, TypedEditEventArgs<Jump> args)
	{
		if (State is null) { return; }

		// Only an edit to the current jump drives the gate, TV, wind and ObsClient handling. Live
		// event messages are checked for all edits in the batch.
		if (State.CurrentJump is not null && args.EditsMap.TryGetValue(State.CurrentJump, out TypedEdit<Jump>? e))
		{
			HandleJumpEditGate(e, State);
			HandleJumpEditTv(e);
			HandleJumpEditWind(e);
			HandleJumpEditObs(e);

			// Stamps FinishTime with the local time when the current round has not ended, the jump
			// has no flag and HasFinished(true) holds.
			if (State.CurrentRound?.HasEnded != true && !State.CurrentJump.HasFlag() && State.CurrentJump.HasFinished(true))
			{
				State.CurrentJump.FinishTime = DateTime.Now;
			}
		}

		HandleJumpEditEvents(args.Edits, State);
	}

	/// <summary>
	/// Skips a jump that already has a Gate, unless coach requests are active and JuryGate is still
	/// empty. It then continues only for style, distance, speed, wind or landing edits. Example:
	/// Gate null, no coach request, a Distance edit and PendingGate 12 give Gate 12, with JuryGate
	/// left as is.
	/// </summary>
	private static void HandleJumpEditGate(TypedEdit<Jump> e, CompetitionState state)
	{
		Jump jump = e.Item;
		bool actualCoachRequest = jump.Competitor.Competition.ActualCoachRequest;
		if (jump.Gate.HasValue)
		{
			if (!actualCoachRequest || jump.JuryGate.HasValue)
			{
				return;
			}
		}

		if (!e.HasStyle() && !e.Has(PropertyName.Distance, PropertyName.Speed, PropertyName.Wind, PropertyName.LandingValue))
		{
			return;
		}

		try
		{
			int? pendingGate = state.Compute[jump].PendingGate;
			// A gate that is part of this same edit is never overwritten by the pending value.
			if (!e.Has(PropertyName.Gate) && !jump.Gate.HasValue)
			{
				jump.Gate = pendingGate;
			}

			if (!e.Has(PropertyName.JuryGate) && (actualCoachRequest && !jump.JuryGate.HasValue))
			{
				jump.JuryGate = pendingGate;
			}

			// Recomputes because Gate or JuryGate may have just changed.
			state.Compute.RecomputeByJump(jump);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Handle jump edit Gate");
		}
	}

	private void HandleJumpEditTv(TypedEdit<Jump> e)
	{
		// Forejumps never reach the TV. Speed and distance flags are set only for edits marked
		// IsServer.
		if (!SpeakerServer.EnableTv || e.Item.IsForejump) { return; }

		SpeakerServerVm speakerServer = SpeakerServer;
		var results = e.Has(PropertyName.ComputedPoints, PropertyName.ComputedRank, PropertyName.Gate, PropertyName.Wind, PropertyName.Distance, PropertyName.StyleA, PropertyName.StyleB, PropertyName.StyleC, PropertyName.StyleD, PropertyName.StyleE);
		var competition = false;
		var speed = e.IsServer && e.Has(PropertyName.Speed);
		var distance = e.IsServer && e.Has(PropertyName.Distance);
		// The gate flag follows the computed gate field rather than the raw Gate property.
		var gate = e.Has(PropertyName.ComputedGateOrPending);
		speakerServer.SendTv(results, competition, gate, speed, distance);
	}

	private void HandleJumpEditWind(TypedEdit<Jump> e)
	{
		// Wind work needs a server-side distance or speed edit, a connected wind client and wind
		// enabled on the jump's class round.
		if (!e.Has(PropertyName.Distance, PropertyName.Speed)) { return; }
		if (!JudgeServer.WindClient.IsConnected) { return; }
		if (e.Item.ClassRound?.EnableWind != true) { return; }
		if (!e.IsServer) { return; }
		Jump jump = e.Item;
		try
		{
			jump.UpdateWindFlags();
			// Wind is requested once the distance arrives and the jump has no wind yet but is
			// WindReady. UpdateWindFlags runs first so WindReady is current.
			if (e.Has(PropertyName.Distance) && !jump.Wind.HasValue && jump.WindReady)
			{
				JudgeServer.GetWindAsync(jump);
			}
			if (e.Has(PropertyName.Speed) && jump.Speed.HasValue)
			{
				decimal speed = jump.Speed.Value;
				JudgeServer.UpdateWindSpeedAsync(speed);
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Handle jump edit Wind");
		}
	}

	private void HandleJumpEditObs(TypedEdit<Jump> e)
	{
		if (!ObsClient.Running) { return; }
		// The ObsClient trigger fires only on server-side speed edits while the client runs.
		if (!e.IsServer || !e.Has(PropertyName.Speed)) { return; }
		ObsClient.JumpTriggerAsync();
	}

	private void HandleJumpEditEvents(List<TypedEdit<Jump>> edits, CompetitionState state)
	{
		// Skipped unless the speaker server or live ticker is running. Only the first
		// current-round edit touching Status, Reason or JuryGate is examined, and later ones in
		// the batch are ignored.
		if (!SpeakerServer.Running && !LiveTicker.Running) { return; }

		TypedEdit<Jump>? edit = edits.FirstOrDefault(x => x.Item.Round == state.CurrentRound && x.Has(PropertyName.Status, PropertyName.Reason, PropertyName.JuryGate));
		if (edit is null) { return; }

		try
		{
			Jump? jump = edit.Item;
			if (edit.Has(PropertyName.JuryGate) && jump is not null)
			{
				// A jury gate is announced only while Gate is still empty and the competitor has
				// both a display bib and a class display name.
				if (jump.JuryGate.HasValue && !jump.Gate.HasValue)
				{
					if (jump.Competitor?.DisplayBib is { } competitorBib)
					{
						if (jump.Competitor.Class?.DisplayName is { } competitorClass)
						{
							state.LiveDataProvider.ControlInfo.OnGate(jump.JuryGate, competitorBib, competitorClass);
						}
					}
				}
			}

			// A DSQ or NPS status each push a live control message and a matching TV event. Both
			// need a display bib.
			if (edit.Has(PropertyName.Status, PropertyName.Reason) && jump.Status == StatusFlag.DSQ)
			{
				if (jump.Competitor.DisplayBib is { } bib)
				{
					state.LiveDataProvider.ControlInfo.OnDSQ(bib, jump.Reason);
					SpeakerServer.SendTvEventDsq(jump);
				}
			}

			if (edit.Has(PropertyName.Status, PropertyName.Reason) && jump.Status == StatusFlag.NPS)
			{
				if (jump.Competitor.DisplayBib is { } bib)
				{
					state.LiveDataProvider.ControlInfo.OnNPS(bib, jump.Reason);
					SpeakerServer.SendTvEventNps(jump);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Handle jump edits live messages");
		}
	}
}
