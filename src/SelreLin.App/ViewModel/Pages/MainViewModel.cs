/*
 * Main window view model. It owns the server manager, the hills, athletes and courses page models,
 * and the searchable competition list. It also holds at most one open competition. OpenCompetition
 * always closes the current one first. OpenState then sets the repository state, loads the data,
 * initialises the state, makes it current, hands it to the servers and finally builds the
 * CompetitionViewModel. CloseCompetition undoes these steps and disposes the state last. Changing
 * tabs saves the EntityLayer and focuses the page being entered. Commands also edit application
 * settings and the start-light views.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Net;
using SelreLin.Core.Services;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using CoreSettings = SelreLin.Core.Properties.Settings;
using Serilog;

namespace SelreLin.App.ViewModel.Pages;

/// <summary>
/// The main window: the competition list, hills, athletes and courses, the open competition and the servers.
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// The member order matches the tab indexes. The first four are main lists, and everything from
    /// CompetitionInfo on lives inside the competition tab at index 4, which SetTab relies on.
    /// </summary>
    public enum Tab
    {
        Competitions,
        Hills,
        Athletes,
        Courses,
        CompetitionInfo,
        CompetitionClasses,
        CompetitionLaps,
        CompetitionOfficials,
        CompetitionAthletes,
        CompetitionJumping,
        CompetitionCrossCountry,
    }

    private int _tabIndex;
    private CompetitionViewModel? _competitionContext;

    public MainViewModel()
    {
        Servers = new ServerManager(EntityRepository, WebSession.Instance);
        HillsPageContext = new HillsPageVm(this);
        DataCompetitorsPageContext = new DataCompetitorsPageVm(this);
        CoursesPageContext = new CoursesPageVm(this);
        // The competition list is sorted by start time and searched by name.
        Competitions = EntityRepository.Competitions.WrapViewSearchable(x => x.Model.StartTime, x => x.Name);
    }

    public EntityRepository EntityRepository => EntityRepository.Instance;

    public EntityLayer EntityLayer => EntityRepository.EntityLayer;

    public ServerManager Servers { get; }

    public HillsPageVm HillsPageContext { get; }

    public DataCompetitorsPageVm DataCompetitorsPageContext { get; }

    public CoursesPageVm CoursesPageContext { get; }

    public SearchableViewWrapper<CompetitionVm> Competitions { get; }

    public CompetitionViewModel? CompetitionContext
    {
        get => _competitionContext;
        private set
        {
            // IsCompetitionOpen is derived from this property, so its change is raised together
            // with a real change here.
            if (SetProperty(ref _competitionContext, value))
                OnPropertyChanged(nameof(IsCompetitionOpen));
        }
    }

    public bool IsCompetitionOpen => CompetitionContext != null;

    /// <summary>Index of the main tab control: 0-3 the lists, 4 the open competition.</summary>
    public int TabIndex
    {
        get => _tabIndex;
        set
        {
            // Setting the same index again does nothing. Every real switch saves pending changes
            // before the target page is focused. The Competitions tab and the competition sub-tabs
            // get no Focused call here.
            if (!SetProperty(ref _tabIndex, value))
                return;
            EntityLayer.SaveChanges();
            switch ((Tab)value)
            {
                case Tab.Hills: HillsPageContext.Focused(); break;
                case Tab.Athletes: DataCompetitorsPageContext.Focused(); break;
                case Tab.Courses: CoursesPageContext.Focused(); break;
                case Tab.CompetitionInfo: CompetitionContext?.Focused(); break;
            }
        }
    }

    public void SetTab(Tab tab)
    {
        // For example, SetTab(Tab.Hills) sets index 1. SetTab(Tab.CompetitionLaps) switches to
        // index 4 and passes CompetitionLaps on, so CompetitionContext.Focused runs before the
        // sub-tab is chosen. Competition tabs are ignored while no competition is open.
        if (tab < Tab.CompetitionInfo)
        {
            TabIndex = (int)tab;
            return;
        }

        if (CompetitionContext == null)
            return;
        TabIndex = (int)Tab.CompetitionInfo;
        CompetitionContext.SetTab(tab);
    }

    [RelayCommand]
    private async Task NewCompetition()
    {
        var vm = new NewCompetitionDialogVm();
        if (new InputDialogService().ShowDialog(R.NewCompetition.Get(), vm) != true)
            return;

        // The new competition is added through the EntityLayer and then opened at once.
        var competition = AddCompetition(vm);
        await OpenCompetition(competition.FindVm<CompetitionVm>());
    }

    /// <summary>Adds the competition the dialog describes.</summary>
    public Competition AddCompetition(NewCompetitionDialogVm vm)
        => EntityLayer.AddCompetition(new Competition(vm.Name!, vm.Type, vm.CombinedFormat));

    [RelayCommand]
    private async Task OpenCompetition(CompetitionVm? item)
    {
        if (item == null)
            return;

        // Closing first keeps a single current competition state. The new state is created only
        // after the old one is disposed.
        await CloseCompetition();
        var state = new CompetitionState(EntityLayer, item.Model, Servers.JudgeServer.WindClient);
        await OpenState(state);
        SetTab(Tab.CompetitionInfo);
    }

    /// <summary>Loads the state's competition and shows it.</summary>
    public async Task OpenState(CompetitionState state)
    {
        // The repository state must be set before the data is loaded and the state initialised.
        // The view model is created last, so it sees a fully loaded state that the servers already
        // use.
        EntityRepository.SetState(state);
        EntityLayer.LoadCompetitionData(state.Competition);
        state.Init();
        CompetitionState.SetCurrentInstance(state);
        await Servers.SetStateAsync(state);
        CompetitionContext = new CompetitionViewModel(this, state);
        Log.Information("Opened competition {Name}", state.Competition.Name);
    }

    [RelayCommand]
    private async Task CloseCompetition()
    {
        var context = CompetitionContext;
        if (context == null)
            return;

        // The current state is captured before it is cleared so it can still be disposed at the
        // end.
        var state = CompetitionState.GetCurrentInstance();
        EntityLayer.SaveChanges();
        // Clearing the context first raises IsCompetitionOpen as false. Switching to the
        // Competitions tab then saves again if the index changed, before the view model is
        // disposed.
        CompetitionContext = null;
        TabIndex = (int)Tab.Competitions;
        context.Dispose();
        await Servers.SetStateAsync(null);
        CompetitionState.SetCurrentInstance(null);
        EntityRepository.SetState(null);
        EntityLayer.UnloadCompetitionData();
        // The state is disposed last, after servers, repository and loaded data no longer refer to
        // it.
        if (state != null)
            await state.DisposeAsync();
    }

    [RelayCommand]
    private async Task DeleteCompetition(CompetitionVm? item)
    {
        if (item == null || !DialogUtils.ShowDeleteConfirmation(R.DeleteCompetition.Get(), item.Name))
            return;

        // The competition is closed before removal only when it is the open one.
        if (CompetitionContext?.Competition == item)
            await CloseCompetition();
        EntityLayer.RemoveCompetitions(item.Model);
    }

    [RelayCommand]
    private void EditPoints()
    {
        var matrix = new KombiFinalMatrix();
        // The TryLoad result is ignored, so the dialog shows whatever the matrix holds after the
        // attempt.
        matrix.TryLoad(Settings.Default.KombiMatrix);
        new PointsDialogService().ShowDialog(R.Points.Get(), new PointsDialogVm(matrix));
    }

    [RelayCommand]
    private void EditSpeedLimits()
    {
        var vm = new SpeedLimitsDialogVm();
        if (new InputDialogService().ShowDialog(R.Speed.Get(), vm) != true)
            return;
        // Limits are saved only when the dialog is confirmed.
        Settings.Default.SpeedMin = vm.SpeedMin;
        Settings.Default.SpeedMax = vm.SpeedMax;
        Settings.Default.Save();
    }

    [RelayCommand]
    private void ChangeLanguage()
    {
        var vm = new ValueDialogVm<string>(CoreSettings.Default.Language, R.Language.Get());
        if (new InputDialogService().ShowDialog(R.Language.Get(), vm) != true)
            return;
        // The language setting is stored and saved. Nothing else in this method applies it.
        CoreSettings.Default.Language = vm.Value;
        CoreSettings.Default.Save();
    }

    /// <summary>
    /// These three properties read the settings directly. They refresh only because ToggleSetting
    /// raises PropertyChanged with the setting name, which equals the property name.
    /// </summary>
    public bool EnableWind => Settings.Default.EnableWind;

    public bool EnableEquipmentControl => Settings.Default.EnableEquipmentControl;

    public bool EnableSeeding => Settings.Default.EnableSeeding;

    /// <summary>Turns the named bool setting on or off.</summary>
    [RelayCommand]
    private void ToggleSetting(string name)
    {
        // The setting is cast to bool, so name must be a boolean setting. The change is saved
        // right away.
        Settings.Default[name] = !(bool)Settings.Default[name];
        Settings.Default.Save();
        OnPropertyChanged(name);
    }

    [RelayCommand]
    private void ConfigureStartLights()
    {
        // Without a current competition state the command does nothing.
        var state = CompetitionState.GetCurrentInstance();
        if (state == null)
            return;

        var lights = state.StartLightsManager;
        // The dialog is filled with the saved password and the current timeout and view flags.
        var vm = new StartLightsConfigDialogVm(state.Competition, Settings.Default.StartLightsPassword, lights.InfoTimeout, lights.Views);
        if (new InputDialogService().ShowDialog(R.ConfigureStartLights.Get(), vm) != true)
            return;

        // The dialog values are copied onto the views. ViewsUpdated runs once after all flags are
        // set.
        lights.SetPassword(vm.Password);
        lights.InfoTimeout = vm.InfoTimeout;
        var views = lights.Views;
        views.ViewControl.ShowInfo = vm.ControlInfo;
        (views.ViewGate.ShowInfo, views.ViewGate.ShowCountdown, views.ViewGate.ShowClock) = (vm.GateInfo, vm.GateCountdown, vm.GateClock);
        (views.View1.ShowCurrent, views.View1.ShowNext, views.View1.ShowInfo, views.View1.ShowCountdown, views.View1.ShowClock) = (vm.View1Current, vm.View1Next, vm.View1Info, vm.View1Countdown, vm.View1Clock);
        (views.View2.ShowCurrent, views.View2.ShowNext, views.View2.ShowInfo, views.View2.ShowCountdown, views.View2.ShowClock) = (vm.View2Current, vm.View2Next, vm.View2Info, vm.View2Countdown, vm.View2Clock);
        (views.View3.ShowCurrent, views.View3.ShowNext, views.View3.ShowInfo, views.View3.ShowCountdown, views.View3.ShowClock) = (vm.View3Current, vm.View3Next, vm.View3Info, vm.View3Countdown, vm.View3Clock);
        lights.ViewsUpdated();
    }

    public async Task<bool> TryClose()
    {
        // Closing saves and disposes the competition, then saves again and disposes the servers.
        // The method always returns true.
        await CloseCompetition();
        EntityLayer.SaveChanges();
        await Servers.DisposeAsync();
        return true;
    }

    /// <summary>
    /// Page base for the main window's pages. The repository and EntityLayer are taken once from
    /// the main view model at construction.
    /// </summary>
    public abstract class PageBase : ViewModelBase
    {
        protected PageBase(MainViewModel mainContext)
        {
            MainContext = mainContext;
            EntityRepository = mainContext.EntityRepository;
            EntityLayer = mainContext.EntityLayer;
        }

        public MainViewModel MainContext { get; }

        protected EntityRepository EntityRepository { get; }

        protected EntityLayer EntityLayer { get; }
    }
}
