/*
 * Display row for one timing event, copied from TimingEventArgs. Error, warning, message and the
 * tag or bib are fixed at construction. Receive time, device, type and time raise change
 * notifications, and DeviceString combines device and type.
 */
using System;
using SelreLin.Lib;
using SelreLin.Localization;
using SelreLin.MVVM;
using SelreLin.Timing;

namespace SelreLin.App.ViewModel.Pages;

public class TimingEventVm : PropertyChangedBase
{
	public TimingEventVm(TimingEventArgs e, bool teamCompetition)
	{
		HasTimingError = e.HasError;
		HasTimingWarning = e.HasWarning;
		Message = e.Message;
		ReceiveTime = e.ReceiveTime;
		Device = e.Device;
		Type = e.Type;
		// A tag wins when present. Without one, team competitions show the bib converted with
		// NumberToTeamBib, and other competitions show the raw bib.
		TagBib = e.Tag ?? (teamCompetition ? e.Bib.NumberToTeamBib() : e.Bib);
		Time = e.Time;
	}

	public bool HasTimingError { get; }
	public bool HasTimingWarning { get; }
	public string? Message { get; }

	public DateTime? ReceiveTime
	{
		get => _ReceiveTime;
		set
		{
			if (Nullable.Equals(_ReceiveTime, value)) return;
			_ReceiveTime = value;
			OnPropertyChanged(nameof(ReceiveTime));
		}
	}

	public string? Device
	{
		get => _Device;
		set
		{
			if (string.Equals(_Device, value, StringComparison.Ordinal)) return;
			_Device = value;
			// DeviceString depends on Device, so the Device setter also announces that
			// DeviceString changed.
			OnPropertyChanged(nameof(DeviceString));
			OnPropertyChanged(nameof(Device));
		}
	}

	public string? TagBib { get; }

	public TimeSpan? Time
	{
		get => _Time;
		set
		{
			if (Nullable.Equals(_Time, value)) return;
			_Time = value;
			OnPropertyChanged(nameof(Time));
		}
	}

	public TimingType? Type
	{
		get => _Type;
		set
		{
			if (Nullable.Equals(_Type, value)) return;
			_Type = value;
			// The Type setter does the same, because DeviceString also reads Type.
			OnPropertyChanged(nameof(DeviceString));
			OnPropertyChanged(nameof(Type));
		}
	}

	/// <summary>
	/// Trim drops the joining space when one part is missing; for example, a null device with a
	/// type set yields only the type description.
	/// </summary>
	public string DeviceString => ($"{Device} {Type?.GetDescription()}").Trim();

	#region Fields

	private DateTime? _ReceiveTime;
	private string? _Device;
	private TimeSpan? _Time;
	private TimingType? _Type;

	#endregion Fields
}
