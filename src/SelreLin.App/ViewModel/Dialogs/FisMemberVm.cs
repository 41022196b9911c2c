/*
 * Two bindable view models for FIS export data. FisMemberVm holds a member's function, nation,
 * jury flag and names. FisJuryFunctionVm pairs a display name with a FisJuryFunction value for
 * that function slot. Every setter returns early when the value is unchanged, and otherwise stores
 * it and raises a notification for that property.
 */
using System;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;

namespace SelreLin.App.ViewModel.Dialogs;

public class FisMemberVm : PropertyChangedBase
{
	private FisJuryFunctionVm _function;
	private string _nation;
	private bool _jury;
	private string _firstname;
	private string _lastname;

	public FisJuryFunctionVm Function
	{
		get
		{
			return _function;
		}
		set
		{
			// FisJuryFunctionVm does not override Equals, so this compares references: assigning a
			// different instance with the same Name and Value still replaces the field and
			// notifies.
			if (object.Equals(_function, value))
			{
				return;
			}
			_function = value;
			OnPropertyChanged(nameof(Function));
		}
	}

	public string Nation
	{
		get
		{
			return _nation;
		}
		set
		{
			// The comparison is ordinal, so a change that only alters letter case is stored and
			// notified.
			if (string.Equals(_nation, value, StringComparison.Ordinal))
			{
				return;
			}
			_nation = value;
			OnPropertyChanged(nameof(Nation));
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

	public string Firstname
	{
		get
		{
			return _firstname;
		}
		set
		{
			if (string.Equals(_firstname, value, StringComparison.Ordinal))
			{
				return;
			}
			_firstname = value;
			OnPropertyChanged(nameof(Firstname));
		}
	}

	public string Lastname
	{
		get
		{
			return _lastname;
		}
		set
		{
			if (string.Equals(_lastname, value, StringComparison.Ordinal))
			{
				return;
			}
			_lastname = value;
			OnPropertyChanged(nameof(Lastname));
		}
	}
}

public class FisJuryFunctionVm : PropertyChangedBase
{
	private string _name;
	private FisJuryFunction _value;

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

	public FisJuryFunction Value
	{
		get
		{
			return _value;
		}
		set
		{
			if (_value != value)
			{
				_value = value;
				OnPropertyChanged(nameof(Value));
			}
		}
	}
}
