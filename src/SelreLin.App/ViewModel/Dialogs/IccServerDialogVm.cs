/*
 * Lets the user pick a wind unit, a port from the given list and a baud rate for a serial
 * connection. On closing, the chosen unit is kept in a static field, so the next dialog in the
 * same process opens with it. Port and baud rate are reset each time the dialog is built.
 */
using System;
using System.Linq;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class IccServerDialogVm : InputDialogVm
{
	private string _port;
	private int _baudRate;
	private string _unit;

	private static readonly int[] AvailableBaudRates = new int[8]
	{
		1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200
	};

	private static string _defaultUnit = "m/s";

	public IccServerDialogVm(string[] ports)
	{
		AddInput(new ItemDialogInput(nameof(Unit), R.CCWindUnits.Get(), new string[3] { "m/s", "kph", "mph" }));
		AddInput(new ItemDialogInput(nameof(Port), R.ManualPort.Get(), ports));
		AddInput(new ItemDialogInput(nameof(BaudRate), R.ManualBaudRate.Get(), AvailableBaudRates));
		// Port is null when no ports are passed.
		Port = ports.FirstOrDefault();
		// 9600 is one of AvailableBaudRates, so the default matches an entry in the selection
		// list.
		BaudRate = 9600;
		Unit = _defaultUnit;
	}

	public string Port
	{
		get
		{
			return _port;
		}
		set
		{
			if (!string.Equals(_port, value, StringComparison.Ordinal))
			{
				_port = value;
				OnPropertyChanged(nameof(Port));
			}
		}
	}

	public int BaudRate
	{
		get
		{
			return _baudRate;
		}
		set
		{
			if (_baudRate != value)
			{
				_baudRate = value;
				OnPropertyChanged(nameof(BaudRate));
			}
		}
	}

	public string Unit
	{
		get
		{
			return _unit;
		}
		set
		{
			if (!string.Equals(_unit, value, StringComparison.Ordinal))
			{
				_unit = value;
				OnPropertyChanged(nameof(Unit));
			}
		}
	}

	protected override void Closing()
	{
		_defaultUnit = Unit;
	}
}
