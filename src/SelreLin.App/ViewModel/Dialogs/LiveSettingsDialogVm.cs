/*
 * Builds the live-settings dialog inputs: an automatic-messages switch that, when on, also shows a
 * display time in seconds and a red clear button, plus an optional class-selection input. Turning
 * AutoMessages on or off rebuilds the whole input list through UpdateInputs. The class input is
 * created once, in the constructor, and only when modeSelection is true. GetSelectedClassIds reads
 * the ticked classes from that input and returns an empty array when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.ViewModel.Dialogs.Controls;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class LiveSettingsDialogVm : InputDialogVm
{
	/// <summary>
	/// Null unless the constructor ran with modeSelection; AddInputs then leaves out the separator
	/// and class selection, and GetSelectedClassIds returns an empty array.
	/// </summary>
	private readonly LiveSettingsDialogInput? _input;

	private readonly Action _clearMessageAction;

	private bool _autoMessages;

	private int autoTimeout;

	public bool AutoMessages
	{
		get
		{
			return _autoMessages;
		}
		set
		{
			if (_autoMessages != value)
			{
				_autoMessages = value;
				OnPropertyChanged("AutoMessages");
				// Rebuilds the inputs so the display-time and clear inputs appear or disappear
				// with the switch.
				UpdateInputs();
			}
		}
	}

	public int AutoTimeout
	{
		get
		{
			return autoTimeout;
		}
		set
		{
			if (autoTimeout != value)
			{
				autoTimeout = value;
				OnPropertyChanged("AutoTimeout");
			}
		}
	}

	public LiveSettingsDialogVm(bool modeSelection, bool teamCompetition, int[] selectedClassIds, bool autoMessages, int autoTimeout, Action clearMessageAction)
	{
		// A null id array is treated as empty, so Contains and Any below do not fail.
		if (selectedClassIds == null)
		{
			selectedClassIds = Array.Empty<int>();
		}
		_clearMessageAction = clearMessageAction;
		// This runs before _input is set, so if the setter rebuilds the inputs here the class
		// input is not yet there; the UpdateInputs call at the end covers that case.
		AutoMessages = autoMessages;
		AutoTimeout = autoTimeout;
		// Only classes with at least one combined competitor are offered, sorted by name.
		List<ClassVm> CompetitorClasses = EntityRepository.Instance.Classes.Where((ClassVm x) => x.Model.CombinedCompetitors.Any()).OrderBy((ClassVm x) => x.Name)
			.ToList();
		bool AnyClassesSelected = selectedClassIds.Any();
		if (modeSelection)
		{
			if (teamCompetition)
			{
				// For a team competition every offered class is passed as selected, whatever ids
				// were given.
				_input = new LiveSettingsDialogInput(CompetitorClasses, CompetitorClasses, AnyClassesSelected, true);
			}
			else
			{
				// Otherwise a class is preselected only when its Id is in selectedClassIds; ids
				// that match no offered class are dropped.
				_input = new LiveSettingsDialogInput(CompetitorClasses, CompetitorClasses.Where((ClassVm x) => selectedClassIds.Contains(x.Id)), AnyClassesSelected, false);
			}
		}
		// Needed even when AutoMessages was set above: if autoMessages is false the setter sees no
		// change and never builds the inputs.
		UpdateInputs();
	}

	public int[] GetSelectedClassIds()
	{
		return _input?.GetSelectedClasses().Select((ClassVm x) => x.Id).ToArray() ?? Array.Empty<int>();
	}

	private void UpdateInputs()
	{
		// The list is cleared first so that rebuilding does not add a second copy of each input.
		base.Inputs.Clear();
		AddInputs();
		InputsChanged();
	}

	private void AddInputs()
	{
		List<DialogInput> MessageInputs = new List<DialogInput>
		{
			new BoolDialogInput("AutoMessages", R.AutomaticMessages.Get(), 10)
		};
		if (AutoMessages)
		{
			MessageInputs.Add(new NumberDialogInput("AutoTimeout", R.DisplayTime.Get() + " (s)", 0L));
			MessageInputs.Add(new ButtonDialogInput(R.Clear.Get(), new CommunityToolkit.Mvvm.Input.RelayCommand(_clearMessageAction), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(byte.MaxValue, 81, 81))));
		}
		AddInput(new DialogInputGroup(MessageInputs.ToArray()));
		if (_input != null)
		{
			AddInput(new SeparatorDialogInput());
			AddInput(_input);
		}
	}
}
