/*
 * Connects the app to an Ewoxx server, copies its event, hill, officials, athletes and starting
 * order into the open competition, and shows the connection state and a log of messages.
 * OnStartAsync shows a settings dialog and saves the settings. It then creates the client under
 * the manager's reload lock and makes one event-data request as a check: on failure it stops the
 * client and rethrows, on success it sends the initial data. ServerAdded and ServerRemoved attach
 * and detach the client's events, which refresh the status properties and the log. Each import
 * awaits every network fetch first, then writes entities inside AutoContext blocks and finally
 * triggers computation.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using ComputeMode = SelreLin.App.Computation.ComputeMode;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.Ewoxx;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Core;
using SelreLin.Core.Data;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Localization;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.App.Net.ViewModel;

public partial class EwoxxClientVm : ServerVm<EwoxxClient>
{
    /// <summary>
    /// Events is trimmed only when Count is already above this, before the insert. So the log stays
    /// at 101 entries at most: at 100 nothing is removed and the insert makes 101; at 101 one is
    /// removed and one is added.
    /// </summary>
    private const int MaxEvents = 100;

    /// <summary>
    /// Newest message first, filled by Client_MessageCreated; heartbeat messages never enter the
    /// list.
    /// </summary>
    public ObservableCollection<EventVm> Events { get; } = [];

    public EwoxxClientVm(ServerManager serverManager)
        : base(serverManager)
    {
    }

    /// <summary>
    /// Mirrors Server.Connected and is set only by UpdateInfo; it reads false when there is no
    /// client.
    /// </summary>
    public bool Connected
    {
        get;
        private set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bib text of the client's current jump, as FormatJumpBib builds it: "-" for none, "F" for a
    /// forejump.
    /// </summary>
    public string CurrentString
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public string NextString
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// True when the client and the local state both have a current jump and the two differ.
    /// ForceCurrent uses it to choose between the "set" and "resend" wording, so a change is also
    /// raised for ForceCurrentCommand.
    /// </summary>
    public bool CurrentMismatch
    {
        get;
        private set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(nameof(ForceCurrentCommand));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Not simply the inverse of CurrentMismatch: both are false when there is no client or no
    /// local current jump.
    /// </summary>
    public bool CurrentMatch
    {
        get;
        private set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    
    /// <summary>
    /// Only empties the visible list; EventVm rows whose message is still pending keep their
    /// resolver subscription until it resolves.
    /// </summary>
    public void ClearLog()
    {
        Events.Clear();
    }

    [RelayCommand]
    private void ShowMenu()
    {
        EwoxxMenuDialogVm dialog = new(this);
        new InputDialogService().ShowDialog("Ewoxx", dialog);
    }

    [RelayCommand]
    private void ForceCurrent()
    {
        if (!Running)
            return;

        string caption = CurrentMismatch ? "Set Ewoxx current" : "Resend Ewoxx current";

        if (MessageBox.Show(CurrentMismatch ? "Force set current Ewoxx jump?" : "Resend current Ewoxx jump?", caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;
        
        Server?.ForceCurrent();
    }

    [RelayCommand]
    private async Task ResendAsync()
    {
        try
        {
            ClassRound? selectedClassRound = PromptClassRound("Resend", null);
            if (selectedClassRound is null)
                return;

            EwoxxClient? server = Server;
            if (server is null)
                return;
            
            await server.SendBulkAsync(selectedClassRound);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ewoxx resend round");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    /// <summary>
    /// Asks for confirmation first; a missing client makes the call a silent no-op after the user
    /// said Yes.
    /// </summary>
    public void ResendJump(Jump jump)
    {
        try
        {
            if (MessageBox.Show(R.MsgConfirmSendResult.Get(), "Ewoxx resend jump", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            
            Server?.ResendJump(jump, true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ewoxx resend jump");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    [RelayCommand]
    public async Task ImportEventAsync()
    {
        try
        {
            EwoxxClient? server = Server;
            if (server is null)
                return;

            // Null, not empty, marks a missing schedule; ImportCompetition then builds rounds from
            // the event's heat codes without start times.
            ExmSchedule[]? schedule = null;
            ExmOfficial[] juryJp = [];
            ExmOfficial[] juryCc = [];
            ExmOfficial[] judges = [];

            ExmEventData eventData;
            ExmHillData hillData;
            try
            {
                eventData = await server.FetchEventDataAsync();
                hillData = await server.FetchHillDataAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Import ewoxx data");
                MessageBox.Show(ex.Message, R.Error.Get());
                return;
            }

            try
            {
                schedule = await server.FetchScheduleAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Import ewoxx Schedule");
            }
            
            try
            {
                (juryJp, juryCc, judges) = await server.FetchOfficialsAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Import ewoxx Officials");
            }
                
            // The state is read only after all awaits, so the entity changes below use whatever
            // competition is loaded at that moment.
            CompetitionState? state = ServerManager.State;
            if (state is null)
                return;

            // One AutoContext covers both competition and hill import, so they are written as a
            // single batch of entity changes.
            using (new AutoContext(state.EntityLayer, true))
            {
                Class cls = ImportCompetition(state, eventData, schedule);
                // Jury JP and jury CC officials are merged into one array; ForEachOfficial then
                // sorts them together by Order, so their indices interleave.
                ImportHill(state, cls, hillData, [..juryJp, ..juryCc], judges);
            }

            // Runs after the context is disposed, once the new rounds exist.
            state.Compute.SetResultRoundLast(state.Competition.Rounds, false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ewoxx import event");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    [RelayCommand]
    public async Task ImportAthletesAsync()
    {
        try
        {
            EwoxxClient? server = Server;
            if (server is null)
                return;

            ExmStartlistEntry[] entries;
            try
            {
                entries = await server.FetchStartlistAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Import ewoxx Startlist");
                MessageBox.Show(ex.Message, R.Error.Get());
                return;
            }

            CompetitionState? state = ServerManager.State;
            if (state == null)
                return;

            EwoxxAthleteImportDialogVm dialog = new(state.Competition);
            
            if (!new InputDialogService().ShowDialog(R.SubAthletes.Get(), dialog).GetValueOrDefault())
                return;

            if (dialog.SelectedClass is null)
                return;

            // When existing athletes are not kept, every competitor is removed in its own context
            // before the import context opens. ToArray passes a snapshot of the current list.
            if (!dialog.KeepExisting)
            {
                using (new AutoContext(state.EntityLayer, true))
                {
                    state.EntityLayer.RemoveCompetitors(state.Competition.Competitors.ToArray());
                }
            }

            using (new AutoContext(state.EntityLayer, true))
            {
                // Lap data is refreshed in the same context right after the competitors and
                // classes change.
                ImportStartList(state, dialog.SelectedClass, entries);
                state.EntityLayer.RefreshCompetitorLaps(state.Competition);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ewoxx import athletes");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    [RelayCommand]
    public async Task ImportStartOrderAsync(Round? selectedRound)
    {
        try
        {
            ClassRound? classRound = PromptClassRound(R.SubStatusStartingOrder.Get(), selectedRound);
            if (classRound is null)
                return;

            EwoxxClient? server = Server;
            if (server is null)
                return;

            ExmStartlistEntry[] startList;
            try
            {
                // The start list is requested for the chosen round, so Startorder values belong to
                // that round.
                startList = await server.FetchStartlistAsync(classRound.Round);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Import ewoxx Startlist");
                MessageBox.Show(ex.Message, R.Error.Get());
                return;
            }

            CompetitionState? state = ServerManager.State;
            if (state == null)
                return;

            using (new AutoContext(state.EntityLayer, true))
            {
                ImportStartingOrder(classRound, startList);
            }

            // A full recompute follows because the override orders change the jump sequence.
            state.Compute.Recompute(ComputeMode.All);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ewoxx import starting order");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    /// <summary>
    /// Returns null when no competition is loaded, the dialog is cancelled, class or round is left
    /// empty, or the class has no ClassRound for that round.
    /// </summary>
    private ClassRound? PromptClassRound(string title, Round? selectedRound)
    {
        CompetitionState? state = ServerManager.State;
        if (state is null)
            return null;

        EwoxxClassRoundDialogVm dialog = new(state.Competition, selectedRound);

        if (!new InputDialogService().ShowDialog(title, dialog).GetValueOrDefault())
            return null;

        Class? cls = dialog.SelectedClass;
        Round? round = dialog.SelectedRound;

        if (cls is null || round is null)
            return null;

        return cls.ClassRounds.FirstOrDefault(x => x.Round == round);
    }

    /// <summary>
    /// Updates name, place, rounds and competition type, then returns the class matching the event
    /// gender, creating it if needed. The place gets the country in parentheses only when one is
    /// given: Place "Alpha", Country "BBB" gives "Alpha (BBB)".
    /// </summary>
    private static Class ImportCompetition(CompetitionState state, ExmEventData eventData, ExmSchedule[]? schedule)
    {
        Competition comp = state.Competition;

        comp.Name = eventData.Title;
        comp.Place = string.IsNullOrEmpty(eventData.Country) ? eventData.Place : $"{eventData.Place} ({eventData.Country})";
        if (schedule is not null)
        {
            // Each schedule heat becomes a round with its parsed start time; heats whose code
            // already has a round are skipped inside CreateRound.
            foreach (ExmSchedule sch in schedule)
                CreateRound(state, sch.Heat, GetHeatStartTime(sch));
            
            // The competition starts with the earliest round, in RoundsOrdered order, that falls
            // on the same day as the first non-trial round. For example, a trial at 10:00 and
            // round 1 at 11:00 on one day give 10:00. If no counted round exists, the match falls
            // on rounds without a start time, and StartTime stays unchanged.
            Round? firstCountedRound = comp.RoundsOrdered.FirstOrDefault(x => !x.Trial);
            Round? firstCountedDayRound = comp.RoundsOrdered.FirstOrDefault(x => x.StartTime?.Date == firstCountedRound?.StartTime?.Date);
            if (firstCountedDayRound?.StartTime != null)
                comp.StartTime = firstCountedDayRound.StartTime;
        }
        else
        {
            // A null Heats list creates no rounds.
            foreach (var heatCode in eventData.Heats ?? [])
                CreateRound(state, heatCode, null);
        }
        // Only "NCB" and "SJP" change the competition type; any other discipline leaves type and
        // format as they are.
        switch (eventData.Discipline)
        {
            case "NCB":
                state.SetCompetitionType(CompetitionType.Combined);
                // An unknown combined format code keeps the competition's current combined format.
                state.SetCombinedFormat(eventData.Format switch
                {
                    "IG" => CombinedFormat.Gundersen,
                    "IG2" => CombinedFormat.Gundersen,
                    "MS" => CombinedFormat.MassStart,
                    "TS" => CombinedFormat.Team,
                    "SS" => CombinedFormat.TeamSprint,
                    "T" => CombinedFormat.Gundersen,
                    "C" => CombinedFormat.MassStart,
                    _ => comp.CombinedFormat
                });
                break;
            case "SJP":
                // Team formats are "T" and "ST"; any other jumping format is individual.
                state.SetCompetitionType(eventData.Format is "T" or "ST" ? CompetitionType.Team : CompetitionType.Individual);
                break;
        }

        // Any gender code other than "M" or "W" falls back to the "Mixed" class.
        string className = eventData.Gender switch
        {
            "M" => "Men",
            "W" => "Women",
            "X" => "Mixed",
            _ => "Mixed"
        };
        // The class is matched by exact name, so re-importing reuses it rather than adding a
        // second one.
        Class? cls = state.Competition.Classes.FirstOrDefault(x => x.Name == className);
        if (cls is null)
            cls = state.EntityLayer.AddClass(new Class(comp, null, null, null, className));
        
        return cls;
    }

    /// <summary>
    /// Returns null when both fields are empty. If either one fails its exact format (dd.MM.yyyy
    /// for the date, hh:mm for the time), it logs a warning and returns null, which includes the
    /// case where only one of them is empty. A time "09:30" adds 9 h 30 min to the date's midnight.
    /// </summary>
    private static DateTime? GetHeatStartTime(ExmSchedule schedule)
    {
        if (string.IsNullOrEmpty(schedule.Date) && string.IsNullOrEmpty(schedule.StartTime))
            return null;
        
        if (!DateTime.TryParseExact(schedule.Date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
        {
            Log.Warning("Ewoxx schedule Date invalid: {Date}", schedule.Date);
            return null;
        }
        
        if (!TimeSpan.TryParseExact(schedule.StartTime, @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan time))
        {
            Log.Warning("Ewoxx schedule StartTime invalid: {StartTime}", schedule.StartTime);
            return null;
        }
        
        return date + time; 
    }

    /// <summary>
    /// A round whose EwoxxCode already matches is left untouched, which makes repeated imports
    /// idempotent for rounds.
    /// </summary>
    private static void CreateRound(CompetitionState state, string? heatCode, DateTime? startTime)
    {
        Competition comp = state.Competition;
        if (comp.Rounds.Any(x => x.EwoxxCode == heatCode))
            return;

        // Any code starting with 't' is a trial round, including "trial" and the training codes.
        bool trial = heatCode!.StartsWith('t');
        string name;
        if (heatCode.StartsWith("t1") || heatCode.StartsWith("t2") || heatCode.StartsWith("t3"))
        {
            name = "Official training";
        }
        else
        {
            // Codes not in the table become the round name unchanged.
            name = heatCode switch
            {
                "trial" => "Trial round",
                "qual" => "Qualification",
                "pcr" => "Provisional competition round",
                "r1" => "1. round",
                "r2" => "2. round",
                "r3" => "3. round",
                _ => heatCode
            };
        }
        // Suffixes 1 to 10 are tried in order, moving on only while the current name is taken.
        // With "Official training" and "Official training 1" present, i=1 gives "… 1", i=2 finds
        // that taken and gives "… 2", and later passes keep it.
        string baseName = name;
        for (int i = 1; i <= 10; ++i)
        {
            if (comp.Rounds.Any(x => x.Name == name))
                name = $"{baseName} {i}";
        }

        // Storing EwoxxCode lets the duplicate check above and later Ewoxx requests identify the
        // round.
        state.EntityLayer.AddRound(new Round(comp, name, trial, null)
        {
            EwoxxCode = heatCode,
            StartTime = startTime
        });
    }

    /// <summary>
    /// The hill is found or added from the Ewoxx values. Each field then goes into one conflict
    /// group against the incoming value, and resolver.Resolve() settles them all after the group is
    /// built. Jury distance takes the HS95 value.
    /// </summary>
    private static void ImportHill(CompetitionState state, Class cls, ExmHillData hillData, ExmOfficial[] juryOfficials,
        ExmOfficial[] judgeOfficials)
    {
        Hill? hill = state.EntityLayer.FindOrAddHill(hillData.Name, hillData.KPoint, hillData.MeterValue, hillData.HillSize);
        if (hill is null)
            return;
	        
        var resolver = new ConflictsResolver(SelreLin.Core.ViewModel.Common.ResolveConflicts, false);
        var group = resolver.Add(hill, hill.Name ?? "");
        group.AutoResolve(R.FieldKpoint.Get(), () => hill.KPoint, hillData.KPoint, forceNew: false);
        group.AutoResolve(R.FieldMeterValue.Get(), () => hill.MeterValue, hillData.MeterValue, forceNew: false);
        group.AutoResolve(R.FieldHillSize.Get(), () => hill.HillSize, hillData.HillSize, forceNew: false);
        group.AutoResolve(R.FieldFactorGate.Get(), () => hill.GateDistanceFactor, hillData.FactorGate, forceNew: false);
        group.AutoResolve(R.FieldFactorWindHead.Get(), () => hill.HeadFactor, hillData.FactorWindHead, forceNew: false);
        group.AutoResolve(R.FieldFactorWindTail.Get(), () => hill.TailFactor, hillData.FactorWindTail, forceNew: false);
        group.AutoResolve(R.FieldJuryDistance.Get(), () => hill.JuryDistance, hillData.HillSize95, forceNew: false);
        if (hillData.Gates != null)
        {
            // Gate distances are joined with ';', e.g. gates at 100 and 120 cm give "100;120";
            // without gate data the stored gates are not compared.
            string gates = string.Join(';', hillData.Gates.Select(x => x.DistanceInCM));
            group.AutoResolve(R.FieldGates.Get(), () => hill.Gates, gates, _ => string.Empty, forceNew: false);
        }
        resolver.Resolve();

        // Hills info is refreshed before GetHillInfo so the class's new hill has info for this
        // competition; without it, officials are not written.
        cls.Hill = hill;
        state.EntityLayer.RefreshHillsInfo(state.Competition);
        HillInfo? hillInfo = hill.GetHillInfo(state.Competition);
        if (hillInfo is null)
            return;
            
        // Jury entries get designation, name and the jury flag at index 0, 1, … in Order sequence.
        ForEachOfficial(juryOfficials, (i, official, name) =>
        {
            hillInfo.SetDesignation(i, official.Function);
            hillInfo.SetPerson(i, name);
            hillInfo.SetJury(i, true);
        });

        // Judges use their own index sequence starting at 0, independent of the jury.
        ForEachOfficial(judgeOfficials, (i, _, name) =>
        {
            hillInfo.SetJudge(i, name);
        });
    }

    /// <summary>
    /// Sorts by Order and passes the position in that sorted sequence (not the Order value) with a
    /// display name. Firstname "A", Lastname "B", NOC "CCC" gives "A B, CCC"; without a NOC it
    /// gives "A B".
    /// </summary>
    internal static void ForEachOfficial(ExmOfficial[] officials, Action<int, ExmOfficial, string> callback)
    {
        int index = 0;
        foreach (ExmOfficial official in officials.OrderBy(x => x.Order))
        {
            string name = official.Firstname + " " + official.Lastname;
            if (!string.IsNullOrEmpty(official.NOC))
                name = name + ", " + official.NOC;
            callback(index++, official, name);
        }
    }

    private static void ImportStartList(CompetitionState state, Class cls, ExmStartlistEntry[] entries)
    {
        Competition comp = state.Competition;
        ConflictsResolver resolver = new(SelreLin.Core.ViewModel.Common.ResolveConflicts, false);

        foreach (var entry in entries)
        {
            // A missing or non-numeric FIS code becomes null instead of failing the entry.
            int? fisCode = null;
            if (int.TryParse(entry.FISCode, out int fisCodeInt))
                fisCode = fisCodeInt;

            // The title-cased last name is used for lookup and creation, while the FIS last name
            // field below keeps the raw Ewoxx spelling.
            string? lastname = entry.Lastname?.ToTitleCase();
                
            DataCompetitor dataCompetitor = state.EntityLayer.FindOrAddDataCompetitor(entry.Firstname ?? "", lastname ?? "", fisCode, entry.AthleteCode);
            var group = resolver.Add(dataCompetitor, dataCompetitor.Fullname);
            // The Ewoxx code is the only field registered with forceNew true; the rest use false.
            group.AutoResolve(R.FieldEwoxxCode.Get(), () => dataCompetitor.EwoxxCode, entry.AthleteCode, forceNew: true);
            group.AutoResolve(R.FieldFisCode.Get(), () => dataCompetitor.FISCode, fisCode, forceNew: false);
            group.AutoResolve(R.FieldNation.Get(), () => dataCompetitor.Nation, entry.NOC, forceNew: false);
            group.AutoResolve(R.FieldClub.Get(), () => dataCompetitor.Club, entry.Club, forceNew: false);
            group.AutoResolve($"{R.FieldFirstname.Get()} (FIS)", () => dataCompetitor.FisFirstname, entry.Firstname, forceNew: false);
            group.AutoResolve($"{R.FieldLastname.Get()} (FIS)", () => dataCompetitor.FisLastname, entry.Lastname, forceNew: false);
                
            // A birthdate is compared only when it parses exactly as dd.MM.yyyy; otherwise the
            // stored one is left out of the comparison.
            if (DateTime.TryParseExact(entry.Birthdate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthdate))
                group.AutoResolve(R.FieldDob.Get(), () => dataCompetitor.Birthdate, birthdate, x => x?.ToShortDateString(), forceNew: false);

            // Codes other than "M" and "F" map to Gender.None.
            var gender = entry.Gender switch
            {
                "M" => Gender.Male,
                "F" => Gender.Female,
                _ => Gender.None,
            };
            group.AutoResolve(R.FieldGender.Get(), () => dataCompetitor.Gender, gender, x => x == Gender.None, x => x.GetDescription(), forceNew: false);
                
            // An existing competitor for the same data record is reused, so its class and bib are
            // overwritten rather than duplicated.
            Competitor? competitor = comp.Competitors.FirstOrDefault(x => x.DataCompetitor == dataCompetitor);
            if (competitor is null)
                competitor = state.EntityLayer.AddCompetitor(new Competitor(comp, dataCompetitor, false));
            competitor.Class = cls;
            competitor.Bib = entry.Bib;
        }
        resolver.Resolve();
    }

    /// <summary>
    /// Jumps are matched by the competitor's Ewoxx athlete code. Start list entries with no
    /// matching jump are ignored, and if several jumps share a code only the first gets the start
    /// order.
    /// </summary>
    private static void ImportStartingOrder(ClassRound classRound, ExmStartlistEntry[] startList)
    {
        List<Jump> jumps = classRound.Jumps.ToList();
        jumps.SetDefault(x => x.OverrideOrder);

        foreach (ExmStartlistEntry entry in startList)
        {
            Jump? jump = jumps.FirstOrDefault(x => x.Competitor.DataCompetitor?.EwoxxCode == entry.AthleteCode);
            if (jump is not null)
                jump.OverrideOrder = entry.Startorder;
        }
    }

    /// <summary>
    /// Jump and connection changes both lead to UpdateInfo, which also runs at once so the view
    /// reflects the new client right away.
    /// </summary>
    protected override void ServerAdded(EwoxxClient server)
    {
        server.MessageCreated += Client_MessageCreated;
        server.JumpsChanged += Client_Updated;
        server.ConnectedChanged += Client_Updated;
        UpdateInfo();
    }

    /// <summary>
    /// Unsubscribes the same three handlers so the removed client no longer updates this view
    /// model, then refreshes the status.
    /// </summary>
    protected override void ServerRemoved(EwoxxClient server)
    {
        server.MessageCreated -= Client_MessageCreated;
        server.JumpsChanged -= Client_Updated;
        server.ConnectedChanged -= Client_Updated;
        UpdateInfo();
    }

    private void Client_MessageCreated(object? sender, ExmMessageEventArgs e)
    {
        // Heartbeats are dropped so the periodic keep-alive traffic does not flood the log.
        if (e.Resolver.Message.MessageType == ExmMessageType.HEART_BEAT)
            return;
        
        // The oldest entry sits at the end, so it is removed before the new one is inserted at the
        // front.
        if (Events.Count > MaxEvents)
            Events.RemoveAt(Events.Count - 1);
        Events.Insert(0, new EventVm(e.Resolver));
    }

    private void Client_Updated(object? sender, EventArgs e)
    {
        UpdateInfo();
    }

    /// <summary>
    /// Recomputes every status property from the client and the local state; each setter raises a
    /// change only when its value differs.
    /// </summary>
    private void UpdateInfo()
    {
        Connected = Server?.Connected ?? false;
        CurrentString = FormatJumpBib(Server?.CurrentJump);
        NextString = FormatJumpBib(Server?.NextJump);
        CurrentMismatch = Server is not null && ServerManager.State?.CurrentJump is not null && Server.CurrentJump != ServerManager.State.CurrentJump;
        CurrentMatch = Server is not null && ServerManager.State?.CurrentJump is not null && Server.CurrentJump == ServerManager.State.CurrentJump;
    }
    
    private static string FormatJumpBib(Jump? jump)
    {
        // Priority: no jump gives "-", a forejump gives "F" whatever its competitor, otherwise the
        // competitor's display bib.
        return jump is null ? "-" : jump.IsForejump ? "F" : jump.Competitor.DisplayBib;
    }

    protected override async Task OnStartAsync()
    {
        EwoxxClientDialogVm dialog = new(ServerManager.State?.Competition.Code, Settings.Default.EwoxxHost,
            Settings.Default.EwoxxPort, Settings.Default.EwoxxLogging);

        if (!new InputDialogService().ShowDialog("Ewoxx", dialog).GetValueOrDefault())
            return;

        Settings.Default.EwoxxHost = dialog.Host;
        Settings.Default.EwoxxPort = dialog.Port;
        Settings.Default.EwoxxLogging = dialog.Logging;
        Settings.Default.Save();

        // The reload lock is held while the state is read, its code is overwritten and the client
        // is created and started.
        using (await ServerManager.ReloadLock.ReaderLockAsync())
        {
            CompetitionState? state = ServerManager.State;
            if (state == null)
                return;
                
            state.Competition.Code = dialog.Code;
            
            EwoxxConfig cfg = new()
            {
                Host = dialog.Host,
                Port = dialog.Port,
                Logging = dialog.Logging
            };
            Start(new EwoxxClient(state, cfg));
        }

        // Server is read again after Start, and a null value ends the method without an error.
        EwoxxClient? server = Server;
        if (server is null)
            return;
        
        try
        {
            // This first request checks the connection. Any exception stops the client and is
            // rethrown to the caller, so SendInitial runs only after a successful fetch.
            await server.FetchEventDataAsync();
        }
        catch
        {
            await StopAsync();
            throw;
        }

        server.SendInitial();
    }

    /// <summary>
    /// One log row per message. Its Time is the creation moment, and it listens for its resolver's
    /// outcome once and unsubscribes in the handler. Until the outcome arrives, SendSuccess and
    /// SendError are both false.
    /// </summary>
    public class EventVm : PropertyChangedBase
    {
        private readonly ExmResolver _resolver;

        public EventVm(ExmResolver resolver)
        {
            _resolver = resolver;
            Time = DateTime.Now;
            resolver.Resolved += Resolved;
        }

        private void Resolved(object? sender, ExmResolver.ResolvedEventArgs e)
        {
            _resolver.Resolved -= Resolved;
            // A null error means success; SendError is set as the inverse so the view can bind to
            // either flag.
            SendSuccess = e.Error == null;
            SendError = !SendSuccess;
            Error = e.Error;
        }

        public DateTime Time { get; }

        public string Type => _resolver.Message.MessageType?.ToString().Replace("LP_", "") ?? "<none>";

        public string? Error
        {
            get;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        public bool SendSuccess
        {
            get;
            private set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        public bool SendError
        {
            get;
            private set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged();
            }
        }
    }
}
