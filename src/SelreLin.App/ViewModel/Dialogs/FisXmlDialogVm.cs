/*
 * Collects the settings for an FIS XML export of one competition and remembers most of them for
 * the next time the dialog opens. The constructor builds the jury function list with one member
 * row per function, then fills every field from the competition, from static defaults or from
 * detection. Choosing a class or team class runs ClassChanged, which derives the race gender,
 * reloads the officials from the hill info and pre-fills empty member rows from those officials.
 * Submit and Cancel both copy the current choices into the static defaults and then raise
 * RequestCloseDialog, with true for Submit and false for Cancel. GetMembers turns the filled rows
 * into Member records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib;
using static SelreLin.Lib.Extensions.StringExtensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class FisXmlDialogVm : ViewModelBase, IDialogResultVmHelper
{
    /// <summary>
    /// These static defaults are shared by every instance for the life of the process. Save writes
    /// them and the constructor reads them, so a new dialog starts with the choices made when the
    /// last one closed; until then the nation is a fixed code and the rest fall back to detection.
    /// </summary>
    private static string _defaultNation = "NOR";
    private static string? _defaultCategory;
    private static string? _defaultDiscipline;
    private static int? _defaultSeason;
    private static int? _defaultClassId;
    private static int? _defaultTeamClassId;
    private static FisHill? _defaultHill;
    private static FisRaceGender? _defaultGender;
    private static YesNo? _defaultPlastic;

    private readonly Competition _competition;

    public FisXmlDialogVm(Competition competition)
    {
        _competition = competition;
        IsTeams = competition.EnableTeams;
        // Classes are ordered by the order of their first counting round; a class with no such
        // round has a null key and sorts first.
        Classes = competition.Classes.OrderBy(x => x.FirstCountingClassRound?.Order).FindVm<ClassVm>();
        TeamClasses = competition.TeamClasses.OrderBy(x => x.Name).FindVm<TeamClassVm>();
        Functions =
        [
            new FisJuryFunctionVm { Name = R.MainWindow_ExportFISXML_Submit_FunctionRefereeChief.Get(), Value = FisJuryFunction.CHIEFCOMPETITION },
            new FisJuryFunctionVm { Name = R.MainWindow_ExportFISXML_Submit_FunctionCoordinator.Get(), Value = FisJuryFunction.COORDINATOR },
            new FisJuryFunctionVm { Name = R.FunctionDropdown_RD.Get(), Value = FisJuryFunction.RACEDIRECTOR },
            new FisJuryFunctionVm { Name = R.FunctionDropdown_US.Get(), Value = FisJuryFunction.TECHNICALDELEGATE },
            new FisJuryFunctionVm { Name = R.FunctionDropdown_RD_assist.Get(), Value = FisJuryFunction.RACEDIRECTORASSISTANT },
            new FisJuryFunctionVm { Name = R.FunctionDropdown_TD_assist.Get(), Value = FisJuryFunction.TECHNICALDELEGATEASSISTANT },
            new FisJuryFunctionVm { Name = R.FunctionDropdown_equipmentControl.Get(), Value = FisJuryFunction.EQUIPMENTCONTROL }
        ];
        // Chief of course is offered only for combined competitions.
        if (_competition.Type == CompetitionType.Combined)
        {
            Functions.Add(new FisJuryFunctionVm { Name = R.FunctionDropdown_ACH.Get(), Value = FisJuryFunction.CHIEFOFCOURSE });
        }

        // One member row per function, in the same order as Functions; the shown code never adds
        // or removes rows later.
        Members = [];
        foreach (var function in Functions)
        {
            Members.Add(new FisMemberVm { Function = function });
        }

        Type = FisType.Official;
        // Combined competitions use the CC sector and every other type uses JP.
        Sector = _competition.Type == CompetitionType.Combined ? FisSector.CC : FisSector.JP;
        // Codex is set only when the competition code parses as an integer; otherwise it stays
        // null and its Required attribute marks it as missing.
        if (int.TryParse(competition.Code, out var codex))
        {
            Codex = codex;
        }

        Nation = _defaultNation;
        Category = _defaultCategory;
        Hill = _defaultHill ?? FisHill.NH;
        Plastic = _defaultPlastic ?? YesNo.No;
        // When nothing is remembered and DetectDiscipline finds no match, Discipline stays null.
        Discipline = _defaultDiscipline ?? DetectDiscipline()?.ToString();
        Season = _defaultSeason ?? DetectSeason();

        // Assigning TeamClass or Class runs ClassChanged, so gender, officials and member names
        // are already filled once the constructor ends. Without a remembered id, a team
        // competition takes the first team class and an individual one takes the class with the
        // most competitors. With no classes the value stays null, the setter returns early and
        // ClassChanged does not run.
        if (IsTeams)
        {
            TeamClass = TeamClasses.FirstOrDefault(x => x.Id == _defaultTeamClassId) ?? TeamClasses.FirstOrDefault();
        }
        else
        {
            Class = Classes.FirstOrDefault(x => x.Id == _defaultClassId) ?? Classes.MaxBy(x => x.Model.Competitors.Count);
        }

        // This comes after the class assignment, so a remembered gender overrides the one
        // SetGender just derived.
        if (_defaultGender != null)
        {
            Gender = _defaultGender.Value;
        }
    }

    public bool IsTeams { get; }
    public IEnumerable<ClassVm> Classes { get; }
    public IEnumerable<TeamClassVm> TeamClasses { get; }

    /// <summary>
    /// The whole list is replaced by SetOfficials; its first entry is always the "none" item.
    /// </summary>
    public IEnumerable<DialogOfficialVm> Officials
    {
        get => _officials;
        private set
        {
            if (Equals(_officials, value)) return;
            _officials = value;
            OnPropertyChanged(nameof(Officials));
        }
    }

    /// <summary>
    /// Firstnames and Lastnames feed autocomplete and hold only the names filled in by the last
    /// SetMemberNames pass.
    /// </summary>
    public string[] Firstnames
    {
        get => _firstnames;
        private set
        {
            if (Equals(_firstnames, value)) return;
            _firstnames = value;
            OnPropertyChanged(nameof(Firstnames));
        }
    }
    public string[] Lastnames
    {
        get => _lastnames;
        private set
        {
            if (Equals(_lastnames, value)) return;
            _lastnames = value;
            OnPropertyChanged(nameof(Lastnames));
        }
    }
    public ObservableCollection<FisMemberVm> Members { get; }
    public List<FisJuryFunctionVm> Functions { get; }

    /// <summary>
    /// SetMemberNames also checks parsed nation codes against this list.
    /// </summary>
    public string[] Nations => FisNations.Nations;
    public FisHill[] HillTypes { get; } = [FisHill.NH, FisHill.LH, FisHill.FH];
    public FisRaceGender[] GenderTypes { get; } = [FisRaceGender.M, FisRaceGender.W, FisRaceGender.A];
    public YesNo[] PlasticTypes { get; } = [YesNo.No, YesNo.Yes];
    /// <summary>
    /// Category and Discipline are plain strings taken from the enum member names.
    /// </summary>
    public string[] Categories => Enum.GetNames(typeof(FisCategory));
    public string[] Disciplines => Enum.GetNames(typeof(FisDiscipline));

    public FisType Type
    {
        get => type;
        set
        {
            if (type == value) return;
            type = value;
            OnPropertyChanged(nameof(Type));
        }
    }
    public FisSector Sector
    {
        get => sector;
        set
        {
            if (sector == value) return;
            sector = value;
            OnPropertyChanged(nameof(Sector));
        }
    }
    public FisHill Hill
    {
        get => hill;
        set
        {
            if (hill == value) return;
            hill = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Hill));
        }
    }
    public FisRaceGender Gender
    {
        get => gender;
        set
        {
            if (gender == value) return;
            gender = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Gender));
        }
    }
    public YesNo Plastic
    {
        get => plastic;
        set
        {
            if (plastic == value) return;
            plastic = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Plastic));
        }
    }
    public int Season
    {
        get => season;
        set
        {
            if (season == value) return;
            season = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Season));
        }
    }

    [Required(ErrorMessage = "Required")]
    public int? Codex
    {
        get => codex;
        set
        {
            if (codex == value) return;
            codex = value;
            OnPropertyChanged(nameof(Codex));
        }
    }
    [Required(ErrorMessage = "Required")]
    public string? Nation
    {
        get => nation;
        set
        {
            if (nation == value) return;
            nation = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Nation));
        }
    }
    [Required(ErrorMessage = "Required")]
    public string? Category
    {
        get => category;
        set
        {
            if (category == value) return;
            category = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Category));
        }
    }
    [Required(ErrorMessage = "Required")]
    public string? Discipline
    {
        get => discipline;
        set
        {
            if (discipline == value) return;
            discipline = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Discipline));
        }
    }

    /// <summary>
    /// Class and TeamClass both run ClassChanged after the change notifications, so a new selection
    /// re-derives gender, officials and member names.
    /// </summary>
    public ClassVm? Class
    {
        get => _class;
        set
        {
            if (Equals(_class, value)) return;
            _class = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(Class));
            ClassChanged();
        }
    }
    public TeamClassVm? TeamClass
    {
        get => _teamClass;
        set
        {
            if (Equals(_teamClass, value)) return;
            _teamClass = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(CancelCommand));
            OnPropertyChanged(nameof(TeamClass));
            ClassChanged();
        }
    }


    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    /// <summary>
    /// Picks the rows whose jury flag matches and that have a function and a non-blank name. The
    /// two names are concatenated first, so a row with a first name and no last name is kept, while
    /// two nulls give an empty string and the row is skipped.
    /// </summary>
    public Member[] GetMembers(bool jury) => Members
        .Where(x => x.Jury == jury)
        .Where(x => x.Function != null)
        .Where(x => !string.IsNullOrWhiteSpace((x.Firstname + x.Lastname)))
        .Select(x => new Member(x.Lastname, x.Firstname, x.Nation, x.Function!.Value))
        .ToArray();


    /// <summary>
    /// Individual competitions always map to NH. A combined format outside the four listed ones, or
    /// any other competition type, gives null.
    /// </summary>
    private FisDiscipline? DetectDiscipline() => _competition.Type switch
    {
        CompetitionType.Individual => FisDiscipline.NH,
        CompetitionType.Team => FisDiscipline.TN,
        CompetitionType.Combined => _competition.CombinedFormat switch
        {
            CombinedFormat.Gundersen => FisDiscipline.GUN,
            CombinedFormat.MassStart => FisDiscipline.MS,
            CombinedFormat.Team => FisDiscipline.TE,
            CombinedFormat.TeamSprint => FisDiscipline.TSP,
            _ => null
        },
        _ => null
    };

    /// <summary>
    /// A season runs from June to May and is named after the year it ends in. A start in September
    /// counts toward the following year, and a start in February toward its own year. Without a
    /// start time the current date is used.
    /// </summary>
    private int DetectSeason()
    {
        var date = _competition.StartTime ?? DateTime.Now;
        if (date.Month >= 6)
        {
            return date.Year + 1;
        }

        return date.Year;
    }

    /// <summary>
    /// SetOfficials must run before SetMemberNames, because SetMemberNames reads the Officials list
    /// it builds.
    /// </summary>
    private void ClassChanged()
    {
        SetGender();
        SetOfficials();
        SetMemberNames();
    }

    /// <summary>
    /// A class takes precedence over a team class. With no competitors the gender is left
    /// unchanged. All female gives W and all male gives M. Anything mixed, or a competitor without
    /// gender data, gives A.
    /// </summary>
    private void SetGender()
    {
        var competitors = (Class?.Model.Competitors ?? TeamClass?.Model.Competitors)?.ToList();
        if (competitors == null || !competitors.Any()) return;
        if (competitors.All(x => x.DataCompetitor?.Gender == SelreLin.Core.Data.Gender.Female))
        {
            Gender = FisRaceGender.W;
        }
        else if (competitors.All(x => x.DataCompetitor?.Gender == SelreLin.Core.Data.Gender.Male))
        {
            Gender = FisRaceGender.M;
        }
        else
        {
            Gender = FisRaceGender.A;
        }
    }

    private void SetOfficials()
    {
        // The hill comes from the class, or failing that from any hill of the team class. Without
        // hill info the previous Officials list is kept.
        var hill = Class?.Hill?.Model ?? TeamClass?.Model.GetAnyHill();
        var hillInfo = hill?.GetHillInfo(_competition);
        if (hillInfo == null) return;
        // The "none" entry uses Index -1 so it can never match a real person slot.
        var officials = new List<DialogOfficialVm> { new() { Index = -1 } }; // Add none-entry
        // Person slots 0 to 6 are read and blank ones skipped, so Index keeps the slot number
        // rather than the position in the list.
        for (var i = 0; i < 7; i++)
        {
            var name = hillInfo.GetPerson(i);
            if (string.IsNullOrWhiteSpace(name)) continue;
            officials.Add(new DialogOfficialVm
            {
                Index = i,
                Name = name,
                Designation = hillInfo.GetDesignation(i),
                Jury = hillInfo.GetJury(i)
            });
        }

        Officials = officials;
    }


    /// <summary>
    /// Fills only member rows whose names are still blank, so names already typed survive a class
    /// change. A row matches the official whose Designation equals the display name of the row's
    /// function.
    /// </summary>
    private void SetMemberNames()
    {
        var firstnames = new List<string?>();
        var lastnames = new List<string?>();
        foreach (var member in Members)
        {
            if (!string.IsNullOrWhiteSpace(member.Firstname + member.Lastname)) continue; // Name is already set!

            var official = Officials.FirstOrDefault(x => x.Designation == member.Function?.Name);
            if (official == null) continue;
            if (official.Name.IsNullOrWhiteSpace()) continue;
            // The text before the first comma, period or semicolon is the name and the part after
            // it may be a nation. For example, "A B C, NOR" gives the name parts A, B and C, so
            // the first name is "A B", the last name is "C" and the nation is NOR if that code is
            // in Nations.
            var splits = official.Name.Split(',', '.', ';');
            var names = splits[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string? firstname;
            string? lastname;
            // A single word becomes the first name, with no last name.
            if (names.Length == 1)
            {
                firstname = names[0];
                lastname = null;
            }
            else
            {
                firstname = string.Join(" ", names.Take(names.Length - 1));
                lastname = names[^1];
            }

            // The nation is read only when there are exactly two parts; with more separators it is
            // ignored and the row's nation is left as it was.
            if (splits.Length == 2)
            {
                var nation = splits[1].Trim();
                if (Nations.Contains(nation))
                {
                    member.Nation = nation;
                }
            }

            member.Firstname = firstname;
            member.Lastname = lastname;
            // The jury flag comes from the official, which decides whether GetMembers returns this
            // row for jury or non-jury.
            member.Jury = official.Jury;

            // Used in autocomplete
            firstnames.Add(firstname);
            lastnames.Add(lastname);
        }

        // Blank entries are dropped, for example the null last name of a single-word official.
        Firstnames = firstnames.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()!;
        Lastnames = lastnames.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()!;
    }

    [RelayCommand]
    private void Submit()
    {
        Save();
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }

    /// <summary>
    /// Cancel also calls Save, so the choices are remembered even when the dialog is dismissed;
    /// only the close result differs from Submit.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        Save();
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
    }

    /// <summary>
    /// Codex, Type, Sector and the member rows are not stored, so a new dialog takes them from the
    /// competition again.
    /// </summary>
    private void Save()
    {
        _defaultNation = Nation!;
        _defaultHill = Hill;
        _defaultDiscipline = Discipline;
        _defaultCategory = Category;
        _defaultClassId = Class?.Id;
        _defaultTeamClassId = TeamClass?.Id;
        _defaultSeason = Season;
        _defaultGender = Gender;
        _defaultPlastic = Plastic;
    }


    private FisType type;
    private FisSector sector;
    private FisHill hill;
    private FisRaceGender gender;
    private YesNo plastic;
    private int season;
    private int? codex;
    private string? nation;
    private string? category;
    private string? discipline;
    private ClassVm? _class;
    private TeamClassVm? _teamClass;
    private IEnumerable<DialogOfficialVm> _officials = [];
    private string[] _firstnames = [];
    private string[] _lastnames = [];
}
