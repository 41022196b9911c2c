/*
 * Gathers the title, heading, logo source and trial-round option for a report that covers several
 * competitions. When the dialog closes, it builds a TournamentReportArgs from these values. It
 * also keeps the values in static fields, so the next dialog opened in the same process starts
 * with them. The constructor first fills in defaults from the first competition's name and the
 * builder's default title. It then replaces them with remembered values that are non-empty, and
 * takes the remembered logo competition only if it is in the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.Reporting;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Reporting;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

internal class MultiCompetitionReportDialogVm : InputDialogVm
{
	/// <summary>
	/// These static fields hold the values from the last closed dialog and are shared by every
	/// instance.
	/// </summary>
	private static string? _defaultHeading;

	private static string? _defaultTitle;

	private static bool _defaultIncludeTrial = true;

	private static CompetitionVm? _defaultLogoCompetition;

	private readonly TournamentReportBuilder _builder;

	private readonly List<CompetitionVm> _competitions;

	private TournamentReportArgs? _reportArgs;

	private string? heading;

	private string? title;

	private bool includeTrial;

	private object? logoCompetitionObject;

	public string? Heading
	{
		get
		{
			return heading;
		}
		set
		{
			if (!string.Equals(heading, value, StringComparison.Ordinal))
			{
				heading = value;
				OnPropertyChanged("Heading");
			}
		}
	}

	public string? Title
	{
		get
		{
			return title;
		}
		set
		{
			if (!string.Equals(title, value, StringComparison.Ordinal))
			{
				title = value;
				OnPropertyChanged("Title");
			}
		}
	}

	public bool IncludeTrial
	{
		get
		{
			return includeTrial;
		}
		set
		{
			if (includeTrial != value)
			{
				includeTrial = value;
				OnPropertyChanged("IncludeTrial");
			}
		}
	}

	public object? LogoCompetitionObject
	{
		get
		{
			return logoCompetitionObject;
		}
		set
		{
			if (!object.Equals(logoCompetitionObject, value))
			{
				logoCompetitionObject = value;
				OnPropertyChanged("LogoCompetition");
				OnPropertyChanged("LogoCompetitionObject");
			}
		}
	}

	public CompetitionVm? LogoCompetition => LogoCompetitionObject as CompetitionVm;

	/// <summary>
	/// Throws until Closing has run, because that is the only place that sets _reportArgs.
	/// </summary>
	public TournamentReportArgs ReportArgs => _reportArgs ?? throw new InvalidOperationException();

	public MultiCompetitionReportDialogVm(IEnumerable<CompetitionVm> competitions, TournamentReportBuilder builder)
	{
		_builder = builder;
		_competitions = competitions.ToList();
		AddInput(new TextDialogInput("Title", R.Title.Get()));
		AddInput(new TextDialogInput("Heading", R.Heading.Get()));
		AddInput(new ItemDialogInput("LogoCompetitionObject", R.UseLogosFrom.Get(), _competitions.InsertNullModel(), "DateDisplayName"));
		AddInput(new BoolDialogInput("IncludeTrial", R.IncludeTrialRounds.Get()));
		// Title falls back to the first competition's name, or null if the list is empty.
		Title = _competitions.FirstOrDefault()?.Name;
		Heading = _builder.GetDefaultTitle();
		IncludeTrial = _defaultIncludeTrial;
		if (!string.IsNullOrEmpty(_defaultTitle))
		{
			Title = _defaultTitle;
		}
		if (!string.IsNullOrEmpty(_defaultHeading))
		{
			Heading = _defaultHeading;
		}
		// The remembered logo competition is used only if it is in this dialog's list; otherwise
		// the selection stays unset.
		if (_defaultLogoCompetition != null && _competitions.Contains(_defaultLogoCompetition))
		{
			LogoCompetitionObject = _defaultLogoCompetition;
		}
	}

	protected override void Closing()
	{
		var competitions = _competitions.Select((CompetitionVm x) => x.Model).ToArray();
		// The fields cross over here: Heading becomes the report's Title, and the dialog's Title
		// becomes DetailsTitle. When no competition is chosen for logos, all three logos are null.
		ReportDetailsInfo ReportInfo = new ReportDetailsInfo
		{
			Title = Heading,
			DetailsTitle = Title,
			DetailsLogo1 = LogoCompetition?.Model.Logo1,
			DetailsLogo2 = LogoCompetition?.Model.Logo2,
			DetailsLogoFooter = LogoCompetition?.Model.LogoFooter
		};
		_reportArgs = new TournamentReportArgs(ReportInfo, competitions, IncludeTrial);
		// The chosen values are saved for the next instance, including empty ones. The constructor
		// skips an empty title or heading and keeps its own defaults instead.
		_defaultTitle = Title;
		_defaultHeading = Heading;
		_defaultLogoCompetition = LogoCompetition;
		_defaultIncludeTrial = IncludeTrial;
	}
}
