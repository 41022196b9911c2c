/*
 * Backs a dialog that edits a TV server port and address, each shown as an input bound by property
 * name. Setters notify only on a change. Address compares ordinally, so an edit that changes only
 * letter case still notifies.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.Core.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class TvServerDialogVm : InputDialogVm {
		
	public TvServerDialogVm(ushort port, string address) {
		Port = port;
		Address = address;
		AddInput(new NumberDialogInput(nameof(Port), R.TvServerPort.Get()));
		AddInput(new TextDialogInput(nameof(Address), R.Address.Get(), null));
	}
		
		
	[Required(ErrorMessage = "Required")]
	public ushort Port {
		get => _port;
		set {
			if (_port == value)
				return;
			_port = value;
			OnPropertyChanged();
		}
	}
	private ushort _port;
		
	[NetAddress(false)]
	public string Address {
		get => _address;
		set {
			if (string.Equals(_address, value, StringComparison.Ordinal))
				return;
			_address = value;
			OnPropertyChanged();
		}
	}
	private string _address;
}
