/*
 * Edits the end time and weather readings of one round in an input dialog. The constructor
 * registers the inputs, each bound by name to a property below, then copies the round's current
 * values into those properties. The wind group is registered and filled only when the wind setting
 * is on at that moment. Each setter ignores an unchanged value and otherwise raises a change
 * notification under its own name. The round itself is not modified in this class.
 */
using System.Windows;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.Localization;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class RoundStatsDialogVm : InputDialogVm
    {
        public RoundStatsDialogVm(Round round)
        {
            // Used only by the humidity input: 0 and this value fill the two slots that are null
            // for both temperature inputs.
            const int max_humidity = 100;
            
            // The format HH:mm shows 24-hour hours and minutes, so a time of 14:05 appears as
            // 14:05 rather than 2:05.
            AddInput(new TimeDialogInput(nameof(EndTime), Resources.Time_60, @"HH:mm"));
            // String.Split without options keeps empty entries, so a list such as a;;b gives three
            // items, the middle one an empty string.
            AddInput(new EditableItemDialogInput(nameof(Weather), Titles._Weather, Resources.Weathers1.Split(';')));
            AddInput(new DialogInputGroup(
                new DecimalDialogInput(
                    nameof(AirTemp), 
                    $"{Titles.AirTemperature} (°C)",
                    null, 
                    null, 
                    "", 
                    null),
                new DecimalDialogInput(
                    nameof(SnowTemp), 
                    $"{Titles.SnowTemperature} (°C)", 
                    null, 
                    null,
                    "",
                    null),
                new DecimalDialogInput(
                    nameof(Humidity),
                    $"{Titles.Humidity} (%)",
                    0, 
                    max_humidity,
                    "", 
                    null)));

            // Every field starts at null, so a null value copied from the round matches the field
            // and raises no notification.
            EndTime = round.EndTime;
            Weather = round.Weather;
            AirTemp = round.AirTemp;
            SnowTemp = round.SnowTemp;
            Humidity = round.Humidity;

            // EnableWind reads the setting on every get, but this is the only check. Turning the
            // setting on after construction adds no wind inputs, and while it is off the three
            // wind properties stay null.
            if (EnableWind)
            {
                AddInput(new DialogInputGroup(
                    new DecimalDialogInput(
                        nameof(WindMin), 
                        $"{Titles._Wind} {Resources.SpeedMinimum}", 
                        null, 
                        null,
                        "",
                        null),
                    new DecimalDialogInput(
                        nameof(WindMax), 
                        $"{Titles._Wind} {Resources.SpeedMaximum}", 
                        null, 
                        null,
                        "",
                        null),
                    new DecimalDialogInput(
                        nameof(WindAvg), 
                        $"{Titles._Wind} {Titles.Average}", 
                        null, 
                        null,
                        "",
                        null)));

                // Each wind reading passes through the Round(2) extension before it is stored in
                // the dialog.
                WindMin = round.WindMin.Round(2);
                WindMax = round.WindMax.Round(2);
                WindAvg = round.WindAvg.Round(2);
            }
        }
        
        public bool EnableWind
        {
            get => Properties.Settings.Default.EnableWind;
        }

        private TimeOnly? endTime;
        
        public TimeOnly? EndTime
        {
            get => endTime;
            set
            {
                // The static object Equals treats two nulls as equal and compares TimeOnly values
                // by value, so assigning the same time again raises no notification.
                if (Equals(endTime, value))
                {
                    return;
                }

                endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        private string weather;
        
        public string Weather
        {
            get => weather;
            set
            {
                // Static string.Equals is ordinal, case-sensitive and accepts nulls, so a value
                // that differs only in letter case counts as a change.
                if (string.Equals(weather, value))
                {
                    return;
                }

                weather = value;
                OnPropertyChanged(nameof(Weather));
            }
        }

        private decimal? airTemp;
        
        public decimal? AirTemp
        {
            get => airTemp;
            set
            {
                // Two boxed decimals compare by numeric value regardless of scale, so setting
                // 21.50 over 21.5 counts as no change and raises nothing.
                if (Equals(airTemp, value))
                {
                    return;
                }

                airTemp = value;
                OnPropertyChanged(nameof(AirTemp));
            }
        }

        private decimal? snowTemp;
        
        public decimal? SnowTemp
        {
            get => snowTemp;
            set
            {
                if (Equals(snowTemp, value))
                {
                    return;
                }

                snowTemp = value;
                OnPropertyChanged(nameof(SnowTemp));
            }
        }
        
        private decimal? humidity;
        
        public decimal? Humidity
        {
            get => humidity;
            set
            {
                // The setter accepts any decimal, including values outside 0 to 100.
                if (Equals(humidity, value))
                {
                    return;
                }

                humidity = value;
                OnPropertyChanged(nameof(Humidity));
            }
        }

        private decimal? windMin;
        
        public decimal? WindMin
        {
            get => windMin;
            set
            {
                if (Equals(windMin, value))
                {
                    return;
                }

                windMin = value;
                OnPropertyChanged(nameof(WindMin));
            }
        }

        private decimal? windMax;
        
        public decimal? WindMax
        {
            get => windMax;
            set
            {
                if (Equals(windMax, value))
                {
                    return;
                }

                windMax = value;
                OnPropertyChanged(nameof(WindMax));
            }
        }

        private decimal? windAvg;
        
        public decimal? WindAvg
        {
            get => windAvg;
            set
            {
                if (Equals(windAvg, value))
                {
                    return;
                }

                windAvg = value;
                OnPropertyChanged(nameof(WindAvg));
            }
        }
    }
}
