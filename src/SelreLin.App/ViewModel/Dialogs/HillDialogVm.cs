/*
 * Collects a hill's name and distance figures through input fields grouped in pairs, with
 * validation attributes marking which values are required and which must be positive. Two setters
 * fill in dependent fields: a new K point sets MeterValue through DataHelpers.GetMeterValue, and a
 * new hill size sets JuryDistance. Each derived value can still be edited, but it is replaced
 * whenever its source changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class HillDialogVm : InputDialogVm
{
	private string _name;
	private int? _kpoint;

	private int? _hillSize;

	private decimal? _meterValue;

	private decimal? _juryDistance;

	private decimal? _hillRecord;

	private decimal? _gateFactor;

	public HillDialogVm()
	{
		AddInput(new TextDialogInput(nameof(Name), R.HillName.Get()));
		AddInput(new DialogInputGroup(new DialogInput[]
		{
			new NumberDialogInput(nameof(KPoint), R.KPointDistance.Get()),
			new NumberDialogInput(nameof(HillSize), R.HillSizeDistance.Get())
		}, null, 10));

		AddInput(new DialogInputGroup(new DialogInput[]
		{
			new DecimalDialogInput(nameof(MeterValue), R.MeterValue.Get(), null, null, "", 0.1M),
			new DecimalDialogInput(nameof(JuryDistance), R.JuryPointDistance.Get(), null, null, "", 0.5M)
		}, null, 10));

		AddInput(new DialogInputGroup(new DialogInput[]
		{
			new DecimalDialogInput(nameof(GateFactor), R.WindFactor.Get(), null, null, "", 0.1M),
			new DecimalDialogInput(nameof(HillRecord), R.HillRecord.Get(), null, null, "", 0.5M)
		}, null, 10));
	}

	[Required(ErrorMessage = "Required")]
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

    /// <summary>
    /// KPoint is required and positive, while HillSize may be left empty; the decimal attributes
    /// below split the null rule the same way.
    /// </summary>
    [PositiveInt(allowNull: false)]
    public int? KPoint
	{
		get
		{
			return _kpoint;
		}
		set
		{
			// object.Equals on boxed nullables compares values, so setting null over null or 5
			// over 5 does nothing.
			if (!Equals(_kpoint, value))
			{
				_kpoint = value;
				OnPropertyChanged(nameof(KPoint));
				// Clearing the K point leaves the last derived meter value in place; only a
				// non-null value recomputes it.
				if (_kpoint.HasValue)
				{
					MeterValue = DataHelpers.GetMeterValue(_kpoint.GetValueOrDefault());
				}
			}
		}
	}

    [PositiveInt(allowNull: true)]
    public int? HillSize
	{
		get
		{
			return _hillSize;
		}
		set
		{
			if (!Equals(_hillSize, value))
			{
				_hillSize = value;
				OnPropertyChanged(nameof(HillSize));
				if (value.HasValue)
				{
					// Takes 95 percent of the hill size and rounds it down to a half metre: a hill
					// size of 137 gives 130.15, doubled 260.3, floored 260, halved 130.0.
					JuryDistance = Math.Floor(value.Value * 0.95m * 2m) / 2m;
				}
			}
		}
	}

    [PositiveDecimal(allowNull: false)]
    public decimal? MeterValue
	{
		get
		{
			return _meterValue;
		}
		set
		{
			if (!Nullable.Equals(_meterValue, value))
			{
				_meterValue = value;
				OnPropertyChanged(nameof(MeterValue));
			}
		}
	}

    [Distance(allowNull: true)]
    public decimal? JuryDistance
	{
		get
		{
			return _juryDistance;
		}
		set
		{
			if (!Nullable.Equals(_juryDistance, value))
			{
				_juryDistance = value;
				OnPropertyChanged(nameof(JuryDistance));
			}
		}
	}

    [Distance(allowNull: true)]
    public decimal? HillRecord
	{
		get
		{
			return _hillRecord;
		}
		set
		{
			if (!Nullable.Equals(_hillRecord, value))
			{
				_hillRecord = value;
				OnPropertyChanged(nameof(HillRecord));
			}
		}
	}

    [PositiveDecimal(allowNull: true)]
    public decimal? GateFactor
	{
		get
		{
			return _gateFactor;
		}
		set
		{
			if (!Nullable.Equals(_gateFactor, value))
			{
				_gateFactor = value;
				OnPropertyChanged(nameof(GateFactor));
			}
		}
	}
}
