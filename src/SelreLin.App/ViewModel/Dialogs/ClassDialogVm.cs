/*
 * Collects the inputs for creating or editing a class in a competition. The constructor adds a
 * fixed head of inputs and records how many there are: name, hill and, for individual competitions
 * without combined teams, a master class. AddInputs then appends a tail whose shape depends on the
 * competition settings and on whether a master class is chosen. Changing MasterClassObject between
 * empty and set rebuilds only that tail, and resets Ranked and UnusedBibs to their defaults.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;
using System;
using System.Linq;

namespace SelreLin.App.ViewModel.Dialogs;

public class ClassDialogVm : InputDialogVm
{
    private readonly CompetitionVm _competition;
    private readonly int _numKeepInputs;
    private readonly Func<CourseVm> _addCourse;

    public ClassDialogVm(CompetitionVm competition, Func<HillVm> addHill, Func<MasterClassVm> addMasterClass,
        Func<CourseVm> addCourse)
    {
        _competition = competition;
        _addCourse = addCourse;

        // Hills are offered in ascending KPoint order. Master classes are sorted by name, then by
        // start time, with those lacking a start time placed last.
        var hills = EntityRepository.Instance.Hills.OrderBy(x => x.KPoint).InsertNullModel();
        var masterClasses = competition.Model.MasterClasses
            .OrderBy(x => x.Name)
            .ThenByNullLast(x => x.StartTime)
            .FindVm<MasterClassVm>()
            .InsertNullModel();

        AddInput(new TextDialogInput(nameof(Name), R.Name.Get()));
        AddInput(new ItemDialogInput(nameof(HillObject), R.Hill.Get(), hills, nameof(HillVm.Name), addHill));
        // The same condition guards the combined-team block in AddInputs, so those inputs appear
        // only where this picker exists and no master class is selected in it.
        if (competition.Type == CompetitionType.Individual && !competition.Model.EnableCombinedTeams)
            AddInput(new ItemDialogInput(nameof(MasterClassObject), R.MasterClass.Get(), masterClasses,
                nameof(MasterClassVm.DisplayName), addMasterClass));
        // Must be taken after the fixed inputs and before AddInputs, because UpdateInputs removes
        // every input from this index on.
        _numKeepInputs = Inputs.Count;

        AddInputs();
    }

    [Required(ErrorMessage = "Required")]
    public string? Name
    {
        get;
        set
        {
            // The comparison is ordinal, so a change in letter case alone still counts as a change
            // and raises the notification.
            if (string.Equals(field, value, StringComparison.Ordinal)) return;
            field = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public object? HillObject
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;

            // Hill is derived from HillObject and yields null when the selection is not a HillVm,
            // so bindings to it are notified here too.
            OnPropertyChanged(nameof(Hill));
            OnPropertyChanged(nameof(HillObject));
        }
    }

    public HillVm? Hill => HillObject as HillVm;

    public object? CourseObject
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;

            OnPropertyChanged(nameof(Course));
            OnPropertyChanged(nameof(CourseObject));
        }
    }

    public CourseVm? Course => CourseObject as CourseVm;

    public object? MasterClassObject
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            // Captured before the assignment so the setter can tell whether the selection crossed
            // between empty and set. Switching from one master class to another leaves the inputs
            // untouched.
            var oldMasterClassNull = MasterClass == null;
            field = value;

            OnPropertyChanged(nameof(MasterClass));
            OnPropertyChanged(nameof(MasterClassObject));

            if (oldMasterClassNull && MasterClass != null || !oldMasterClassNull && MasterClass == null)
            {
                UpdateInputs();
            }
        }
    }

    public MasterClassVm? MasterClass => MasterClassObject as MasterClassVm;

    public bool Ranked
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(Ranked));
        }
    }

    [PositiveDecimal(true)]
    public decimal? CombinedPointFactor
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(CombinedPointFactor));
        }
    }

    public TimeOnly? CombinedStartTime
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(CombinedStartTime));
        }
    }

    public TimeOnly? WaveStartTime1
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(CombinedWave1));
            OnPropertyChanged(nameof(WaveStartTime1));
        }
    }

    public TimeOnly? WaveStartTime2
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(CombinedWave2));
            OnPropertyChanged(nameof(WaveStartTime2));
        }
    }

    /// <summary>
    /// Gives the whole seconds of the wave start time, truncated by the cast. For example, 00:02:30
    /// gives 150, and null stays null.
    /// </summary>
    public int? CombinedWave1 => (int?)WaveStartTime1?.ToTimeSpan().TotalSeconds;

    public int? CombinedWave2 => (int?)WaveStartTime2?.ToTimeSpan().TotalSeconds;

    [PositiveInt(false)]
    public int UnusedBibs
    {
        get;
        set
        {
            if (field == value) return;
            field = value;

            OnPropertyChanged(nameof(UnusedBibs));
        }
    }

    private void UpdateInputs()
    {
        // Drops only the variable tail. The fixed head below _numKeepInputs is kept, so values
        // entered there survive the rebuild.
        Inputs.RemoveRange(_numKeepInputs, Inputs.Count - _numKeepInputs);
        AddInputs();
        InputsChanged();
    }

    private void AddInputs()
    {
        // Every rebuild starts from these defaults, so edits to Ranked and UnusedBibs are lost
        // whenever the master class selection crosses between empty and set.
        Ranked = true;
        UnusedBibs = 0;

        if (MasterClass == null && _competition.Type == CompetitionType.Individual && !_competition.Model.EnableCombinedTeams)
        {
            if (_competition.Model.EnablePointFactor)
                AddInput(new TextDialogInput(nameof(CombinedPointFactor),
                    R.CombinedTeamPointFactor.Get()));

            AddInput(new TimeDialogInput(nameof(CombinedStartTime), R.CompletionTime.Get(), "HH:mm:ss"));

            if (_competition.Model.CrossCountryFinish)
                AddInput(new DialogInputGroup(new DialogInput[]
                {
                    new TimeDialogInput(nameof(WaveStartTime1), R.WaveStartTime.Get() + " 1",
                        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(15).ToTimeOnly(), "mm:ss"),
                    new TimeDialogInput(nameof(WaveStartTime2), R.WaveStartTime.Get() + " 2",
                        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(15).ToTimeOnly(), "mm:ss")
                }));

            var courses = EntityRepository.Instance.Courses.OrderBy(x => x.Name).InsertNullModel();
            AddInput(new ItemDialogInput(nameof(CourseObject), R.Course.Get(), courses, nameof(CourseVm.Name),
                _addCourse));

            // Prefilled from the competition's combined format each time this block is built. When
            // the block is skipped, the factor keeps whatever value it had.
            CombinedPointFactor = _competition.CombinedFormat.GetPointFactor();
        }

        if (!_competition.EnableTeams)
        {
            // Without teams, three unused starting places is the prefilled default, replacing the
            // zero set at the start of this method.
            UnusedBibs = 3;
            AddInput(new TextDialogInput(nameof(UnusedBibs), R.UnusedStartingPlaces.Get()));
            AddInput(new BoolDialogInput(nameof(Ranked), R.RankedTeams.Get()));
        }
    }
}
