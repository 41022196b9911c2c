/*
 * Builds an input dialog for assigning bib numbers from a method selector and a starting bib in
 * one group, an optional reuse-mode selector, and either a team-class picker or a class list
 * depending on the constructor. On closing, the chosen method and reuse mode are kept in static
 * fields. The next dialog opened in the same process then starts with them if they are still
 * offered.
 */
using SelreLin.App.Business;
using SelreLin.App.ViewModel.Dialogs.Controls;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;
using static SelreLin.Localization.Properties.RExtensions;

namespace SelreLin.App.ViewModel.Dialogs;

public class BibNumberDialogVm : InputDialogVm
{
	/// <summary>
	/// Static, so every instance shares it; it is null until the first dialog closes.
	/// </summary>
	private static AssignmentMethod? _defaultMethod;
	private static BibReuseMode _defaultReuseMode;
	private readonly HillClassDialogInput? _listInput;
	private readonly bool _enableReuse;
	private int? _bib;
	private AssignmentMethod _method;
	private BibReuseMode _reuseMode;
	private object? _selectedTeamClassObject;

	public BibNumberDialogVm(bool seeding, IEnumerable<TeamClassVm> teamClasses, params AssignmentMethod[] methods)
		: this(false, seeding, methods)
	{
		AddInput(new ItemDialogInput(nameof(SelectedTeamClassObject), R.Teams.Get(), teamClasses.InsertNullModel(), nameof(TeamClassVm.Name)));
	}

	public BibNumberDialogVm(bool enableReuse, bool seeding, IEnumerable<ClassVm> classes, params AssignmentMethod[] methods)
		: this(enableReuse, seeding, methods)
	{
		// Only this constructor sets _listInput, so GetSelectedClasses returns an empty array for
		// dialogs built the other two ways.
		_listInput = new(classes, false);
		AddInput(_listInput);
	}

	public BibNumberDialogVm(bool enableReuse, bool seeding, params AssignmentMethod[] methods)
	{
		_enableReuse = enableReuse;

		var methodList = methods.ToList();

		// Seeding is put first when it is requested and not already passed, so it becomes the
		// initial method when no usable default is stored.
		if (seeding && !methodList.Contains(AssignmentMethod.Seeding))
		{
			methodList.Insert(0, AssignmentMethod.Seeding);
		}

		var firstGroup = new DialogInputGroup(new DialogInput[]
		{
			new ItemDialogInput
			(
				nameof(Method),
				R.AssignBy.Get(),
				methodList
			),
			new NumberDialogInput
			(
				nameof(Bib),
				R.Bib.Get(),
				1
			)
		});

		AddInput(firstGroup);

		if (enableReuse)
		{
			AddInput(new ItemDialogInput
			(
				nameof(ReuseMode),
				R.AssignDifferentBibs.Get(),
				typeof(BibReuseMode)
			));

			ReuseMode = _defaultReuseMode;
		}

		Bib = 1;
		// The stored default is reused only if this dialog's list offers it; for example, a stored
		// Seeding falls back to the first listed method when seeding is false and Seeding was not
		// passed.
		if (_defaultMethod.HasValue && methodList.Contains(_defaultMethod.Value))
		{
			Method = _defaultMethod.Value;
		}
		else
		{
			Method = methodList.First();
		}
	}

	[BibNumber(allowZero: false)]
	public int? Bib
	{
		get => _bib;
		set => SetProperty(ref _bib, value);
	}

	public AssignmentMethod Method
	{
		get => _method;
		set => SetProperty(ref _method, value);
	}

	public BibReuseMode ReuseMode
	{
		get => _reuseMode;
		set => SetProperty(ref _reuseMode, value);
	}

	public object? SelectedTeamClassObject
	{
		get => _selectedTeamClassObject;
		set
		{
			if (SetProperty(ref _selectedTeamClassObject, value))
			{
				OnPropertyChanged(nameof(SelectedTeamClass));
			}
		}
	}

	public TeamClassVm? SelectedTeamClass => SelectedTeamClassObject as TeamClassVm;

	public ClassVm[] GetSelectedClasses() => _listInput?.GetSelectedClasses() ?? [];

	protected override void Closing()
	{
		_defaultMethod = Method;

		if (_enableReuse)
		{
			_defaultReuseMode = ReuseMode;
		}
	}
}
