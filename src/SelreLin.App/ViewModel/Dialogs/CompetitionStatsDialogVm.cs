/*
 * Edits the weather and snow statistics of a competition: the constructor declares the inputs,
 * then copies the competition's current values into the bound properties. Weather offers a list of
 * choices that can still be typed over, and the three numeric readings share one grouped row. Each
 * setter raises a change notification only when the value actually differs.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;
using System;

namespace SelreLin.App.ViewModel.Dialogs;

public class CompetitionStatsDialogVm : InputDialogVm
{
    public CompetitionStatsDialogVm(Competition competition)
    {
        // Upper bound for the humidity input, which accepts 0 to 100 percent.
        const int maxHumidity = 100;

        // The choices come from one localized string split at each semicolon, so no single choice
        // can contain a semicolon.
        AddInput(new EditableItemDialogInput(nameof(Weather), R.Weather.Get(),
            R.WeatherItems.Get().Split(';')));
        AddInput(new TextDialogInput(nameof(SnowConditions), R.SnowConditions.Get()));
        AddInput(new DialogInputGroup(new DialogInput[]
        {
            new DecimalDialogInput(nameof(AirTemp), R.AirTemp.Get() + " (°C)"),
            new DecimalDialogInput(nameof(SnowTemp), R.SnowTemp.Get() + " (°C)"),
            new DecimalDialogInput(nameof(Humidity), R.Humidity.Get() + " (%)", 0, maxHumidity)
        }));

        // Copied after the inputs exist. From here on the edited values live in these properties,
        // not in the competition.
        Weather = competition.Weather;
        SnowConditions = competition.SnowConditions;
        AirTemp = competition.AirTemp;
        SnowTemp = competition.SnowTemp;
        Humidity = competition.Humidity;
    }

    public string? Weather
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;
            field = value;

            OnPropertyChanged(nameof(Weather));
        }
    }

    public string? SnowConditions
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;
            field = value;

            OnPropertyChanged(nameof(SnowConditions));
        }
    }

    public decimal? AirTemp
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged(nameof(AirTemp));
        }
    }

    public decimal? SnowTemp
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged(nameof(SnowTemp));
        }
    }

    public decimal? Humidity
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged(nameof(Humidity));
        }
    }
}
