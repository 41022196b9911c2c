/*
 * Collects a new competition's name, type and combined format; the name is required. Changing Type
 * or CombinedFormat rebuilds the input list, so the inputs offered can depend on those two values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.Core.Data;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class NewCompetitionDialogVm : InputDialogVm
{
	private string? name;

	private CompetitionType _type;

	private CombinedFormat _combinedFormat;

	[Required(ErrorMessage = "Required")]
	public string? Name
	{
		get
		{
			return name;
		}
		set
		{
			if (!string.Equals(name, value, StringComparison.Ordinal))
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}
	}

	public CompetitionType Type
	{
		get
		{
			return _type;
		}
		set
		{
			if (_type != value)
			{
				_type = value;
				OnPropertyChanged("Type");
				UpdateInputs();
			}
		}
	}

	public CombinedFormat CombinedFormat
	{
		get
		{
			return _combinedFormat;
		}
		set
		{
			if (_combinedFormat != value)
			{
				_combinedFormat = value;
				OnPropertyChanged("CombinedFormat");
				UpdateInputs();
			}
		}
	}

	public NewCompetitionDialogVm()
	{
		AddInputs();
	}

	private void UpdateInputs()
	{
		// The list is cleared before AddInputs is called again, so no input shows up twice.
		// InputsChanged then tells the dialog that the set of inputs has changed.
		base.Inputs.Clear();
		AddInputs();
		InputsChanged();
	}
}
