/*
 * Collects the settings for a live FIS connection (host, password, the PortJp and PortCc ports,
 * Codex, category, discipline, class and gender) and remembers them for the next time the dialog
 * opens. Static fields hold the last values and are shared by every instance. The constructor
 * seeds the properties from those fields and fills gaps with a discipline detected from the
 * competition, the class with the most competitors and fixed port numbers. Choosing a class
 * recomputes Gender from its competitors. Submit and Cancel both call Save to write the current
 * values back before raising RequestCloseDialog with true or false.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.App.ImportExport.FIS.Live;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class LiveFisConfigDialogVm : ViewModelBase, IDialogResultVmHelper
{
	/// <summary>
	/// These statics outlive each dialog instance and change only in Save, so a later dialog
	/// reopens with whatever was last entered, even if that dialog was cancelled.
	/// </summary>
	private static string _defaultHost = "live.fisski.com";
	private static int _defaultPortJp;
	private static int _defaultPortCc;
	private static int? _defaultCodex;
	private static string? _defaultCategory;
	private static string? _defaultDiscipline;
	private static FisRaceGender? _defaultGender;
	private static int? _defaultClassId;

	private string? _host;
	private string? _password;
	private int _portJp;
	private int _portCc;
	private FisRaceGender _gender;
	private int? _codex;
	private string? _category;
	private string? _discipline;
	private ClassVm? _class;

	/// <summary>
	/// The genders offered for selection, in this order.
	/// </summary>
	public FisRaceGender[] GenderTypes { get; } = [FisRaceGender.M, FisRaceGender.W, FisRaceGender.A];

	public LiveFisConfigDialogVm(Competition competition, string password)
	{
		IsCombined = competition.Type == CompetitionType.Combined;

		// Classes are sorted by the Order of their first counting round, and a class without one
		// has a null key, which OrderBy puts first.
		Classes = competition.Classes.OrderBy(x => x.FirstCountingClassRound?.Order).FindVm<ClassVm>();

		Host = _defaultHost;
		Password = password;
		PortJp = _defaultPortJp;
		PortCc = _defaultPortCc;
		Codex = _defaultCodex;
		Category = _defaultCategory;
		// A remembered discipline wins; otherwise one is derived from the competition type, and it
		// stays null when DetectDiscipline finds no match.
		Discipline = _defaultDiscipline ?? DetectDiscipline(competition)?.ToString();
		// Setting Class runs DetectGender in its setter, and a remembered gender set just below
		// overrides that result: if the remembered gender is M and the chosen class is all female,
		// Gender goes to W and then back to M.
		Class = Classes.FirstOrDefault(x => x.Id == _defaultClassId) ?? Classes.MaxBy(x => x.Model.Competitors.Count);
		if (_defaultGender.HasValue)
			Gender = _defaultGender.Value;

		// A port of 0 means none was remembered yet. A combined competition gets 1653 and 1753,
		// and any other gets 1650 for PortJp while PortCc keeps its remembered value.
		if (IsCombined) {
			if (PortJp == 0)
				PortJp = 1653; 
			if (PortCc == 0)
				PortCc = 1753;
		} else if (PortJp == 0) {
			PortJp = 1650;
		}
	}

	public bool IsCombined { get; }
	public IEnumerable<ClassVm> Classes { get; }

	public string[] Categories => Enum.GetNames<FisCategory>();
	public string[] Disciplines => Enum.GetNames<LiveFisDiscipline>();

	[Required(ErrorMessage = "Required")]
	public string? Host {
		get => _host;
		set {
			if (string.Equals(_host, value, StringComparison.Ordinal))
				return;
			_host = value;
			// The command properties are announced as changed along with the value, so bindings to
			// SubmitCommand and CancelCommand re-read them.
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	[Required(ErrorMessage = "Required")]
	public string? Password {
		get => _password;
		set {
			if (string.Equals(_password, value, StringComparison.Ordinal))
				return;
			_password = value;
			OnPropertyChanged();
		}
	}

	public int PortJp {
		get => _portJp;
		set {
			if (_portJp == value)
				return;
			_portJp = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	public int PortCc {
		get => _portCc;
		set {
			if (_portCc == value)
				return;
			_portCc = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	public FisRaceGender Gender {
		get => _gender;
		set {
			if (_gender == value)
				return;
			_gender = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	[Required(ErrorMessage = "Required")]
	public int? Codex {
		get => _codex;
		set {
			if (_codex == value)
				return;
			_codex = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	[Required(ErrorMessage = "Required")]
	public string? Category {
		get => _category;
		set {
			if (string.Equals(_category, value, StringComparison.Ordinal))
				return;
			_category = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	[Required(ErrorMessage = "Required")]
	public string? Discipline {
		get => _discipline;
		set {
			if (string.Equals(_discipline, value, StringComparison.Ordinal))
				return;

			_discipline = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();
		}
	}

	[Required(ErrorMessage = "Required")]
	public ClassVm? Class {
		get => _class;
		set {
			if (Equals(_class, value))
				return;

			_class = value;
			OnPropertyChanged(nameof(SubmitCommand));
			OnPropertyChanged(nameof(CancelCommand));
			OnPropertyChanged();

			// If the new class is null or has no competitors, DetectGender returns null and the
			// current Gender is kept.
			if (DetectGender(value?.Model) is { } g)
				Gender = g;
		}
	}

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

	/// <summary>
	/// Maps the competition type, and for combined competitions the combined format, to a
	/// discipline; any case not listed here yields null.
	/// </summary>
	private LiveFisDiscipline? DetectDiscipline(Competition competition)
	{
		switch (competition.Type) {
		case CompetitionType.Individual:
			return LiveFisDiscipline.SJI;
		case CompetitionType.Team:
			return LiveFisDiscipline.SJT;
		case CompetitionType.Combined:
			switch (competition.CombinedFormat) {
			case CombinedFormat.Gundersen:
			case CombinedFormat.ReducedCC:
				return LiveFisDiscipline.NCG;
			case CombinedFormat.MassStart:
			case CombinedFormat.SeparateDay:
			case CombinedFormat.CompactMassStart:
				return LiveFisDiscipline.NCM;
			case CombinedFormat.TeamSprint:
			case CombinedFormat.ClassicSprintFIS:
				return LiveFisDiscipline.NCT;
			default:
				return null;
			}
		default:
			return null;
		}
	}

	/// <summary>
	/// W needs every competitor to be female and M needs every one to be male. A competitor without
	/// DataCompetitor or with another gender matches neither, so three women and one such entry
	/// give A.
	/// </summary>
	private FisRaceGender? DetectGender(Class? cls)
	{
		var competitors = cls?.Competitors;
		if (competitors == null || competitors.Count == 0)
			return null;

		if (competitors.All(x => x.DataCompetitor?.Gender == SelreLin.Core.Data.Gender.Female))
			return FisRaceGender.W;

		if (competitors.All(x => x.DataCompetitor?.Gender == SelreLin.Core.Data.Gender.Male))
			return FisRaceGender.M;

		return FisRaceGender.A;
	}

	[RelayCommand]
	private void Submit()
	{
		Save();

		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
	}

	[RelayCommand]
	private void Cancel()
	{
		// Cancel saves as well, so values edited before cancelling are still offered next time.
		Save();

		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
	}

	private void Save()
	{
		_defaultHost = Host;
		_defaultPortJp = PortJp;
		_defaultPortCc = PortCc;
		_defaultCodex = Codex;
		_defaultDiscipline = Discipline;
		_defaultCategory = Category;
		_defaultGender = Gender;

		// The class is stored by Id, because the next dialog builds new ClassVm objects and
		// matches them by Id.
		_defaultClassId = Class?.Id;
	}
}
