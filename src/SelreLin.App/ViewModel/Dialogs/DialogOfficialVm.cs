/*
 * Holds one official's designation, name, index and jury flag for a dialog, and raises a change
 * notification only when a property gets a different value. Strings compare ordinally, so a change
 * in letter case alone counts as a change and notifies.
 */
using System;
using SelreLin.MVVM;

namespace SelreLin.App.ViewModel.Dialogs;

public class DialogOfficialVm : PropertyChangedBase
{
	private string _designation;
	private string _name;
	private int _index;
	private bool _jury;

	public string Designation
	{
		get
		{
			return _designation;
		}
		set
		{
			if (string.Equals(_designation, value, StringComparison.Ordinal))
			{
				return;
			}
			_designation = value;
			OnPropertyChanged(nameof(Designation));
		}
	}

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			if (string.Equals(_name, value, StringComparison.Ordinal))
			{
				return;
			}
			_name = value;
			OnPropertyChanged(nameof(Name));
		}
	}

	public int Index
	{
		get
		{
			return _index;
		}
		set
		{
			if (_index != value)
			{
				_index = value;
				OnPropertyChanged(nameof(Index));
			}
		}
	}

	public bool Jury
	{
		get
		{
			return _jury;
		}
		set
		{
			if (_jury != value)
			{
				_jury = value;
				OnPropertyChanged(nameof(Jury));
			}
		}
	}
}
