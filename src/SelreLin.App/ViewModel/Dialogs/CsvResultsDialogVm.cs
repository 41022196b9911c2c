/*
 * Gathers settings for exporting results as CSV. The constructor builds one entry per distinct
 * class name, taken from the team classes when teams are enabled and from the passed classes
 * otherwise. It fills CsvResultsOptions from remembered static defaults and from the competition's
 * details. Submit maps each class name to its edited export name, stores the defaults and requests
 * closing with true. Cancel stores the defaults and closes with false. The commands come from the
 * RelayCommand generator, which is why the class is partial.
 */
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.Core;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting;

namespace SelreLin.App.ViewModel.Dialogs {
public partial class CsvResultsDialogVm : ViewModelBase, IDialogResultVmHelper
{
    #region Classes

    public class ClassEntryVm : PropertyChangedBase
    {
        private string _exportName;

        public ClassEntryVm(string name)
        {
            // A null name becomes "" for Name, but ExportName keeps the null.
            Name = name ?? "";
            ExportName = name;
        }

        public string Name { get; }

        public string ExportName
        {
            get => _exportName;
            set
            {
                if (string.Equals(_exportName, value, StringComparison.Ordinal)) return;
                _exportName = value;
                OnPropertyChanged(nameof(ExportName));
            }
        }
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// Static, so the mode, custom count and exercise survive between dialogs in the same process.
    /// The custom count starts at 6.
    /// </summary>
    private static NumCompetitorsMode _defaultNumCompetitorsMode;
    private static int? _defaultCustomNumCompetitors = 6;
    private static string _defaultExercise;

    public List<ClassEntryVm> ClassEntries { get; }
    public CsvResultsOptions Options { get; }

    public NumCompetitorsMode NumCompetitorsMode
    {
        get => Options.NumCompetitorsMode;
        set
        {
            // Writes through to Options, but raises both notifications even when the value is
            // unchanged, so ShowCustomNum is always re-evaluated.
            if (value != Options.NumCompetitorsMode)
            {
                Options.NumCompetitorsMode = value;
            }

            OnPropertyChanged(nameof(ShowCustomNum));
            OnPropertyChanged(nameof(NumCompetitorsMode));
        }
    }

    public bool ShowCustomNum => NumCompetitorsMode == NumCompetitorsMode.Custom;

    public Array NumCompetitorsModes => Enum.GetValues(typeof(NumCompetitorsMode));

    #endregion

    #region Events

    public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

    #endregion

    #region Constructor

    public CsvResultsDialogVm(Competition competition, IEnumerable<Class> classes)
    {
        // DistinctBy keeps the first entry for each Name, which stops ToDictionary in Submit from
        // hitting duplicate keys. Two null-named classes both become "" and merge into one entry.
        ClassEntries = (competition.EnableTeams ? competition.TeamClasses.OrderBy(x => x.Name)
                .Select(x => new ClassEntryVm(x.Name)) : classes.OrderBy(x => x.Name)
                .Select(x => new ClassEntryVm(x.Name)))
            .DistinctBy(x => x.Name)
            .ToList();

        Options = new CsvResultsOptions
        {
            NumCompetitorsMode = _defaultNumCompetitorsMode,
            CustomNumCompetitors = _defaultCustomNumCompetitors,
            Exercise = _defaultExercise,

            Year = competition.StartTime?.Year.ToString(),
            Date = competition.StartTime?.ToString("MM.dd.yyyy"),
            EventName = competition.Name,
            EventOrganizer = competition.Club,
        };
    }

    #endregion

    #region Helper Functions

    private void Save()
    {
        _defaultNumCompetitorsMode = Options.NumCompetitorsMode;
        _defaultCustomNumCompetitors = Options.CustomNumCompetitors;
        _defaultExercise = Options.Exercise;
    }

    #endregion

    #region Commands

    [RelayCommand]
    private void Submit()
    {
        // Keys are the displayed names, possibly "", and values are the edited export names,
        // possibly null.
        Options.ClassNameMap = ClassEntries.ToDictionary(x => x.Name, x => x.ExportName);
        Save();
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }

    [RelayCommand]
    private void Cancel()
    {
        // Saved even on cancel, so edited defaults are kept either way.
        Save();
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
    }

    #endregion
}
}
