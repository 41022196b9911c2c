/*
 * Collects a judge-server password and optional wind-source settings, and builds its input list
 * from the two show flags given to the constructor. Changing EnableWind rebuilds the list, so the
 * address, password and speed fields are present only while wind is enabled. The search button
 * runs a discovery search for "wind" services and writes the result back as the address, using
 * each service's JSON data for a display name. On closing, the search is cancelled and the enable
 * and speed choices are kept as defaults for the next instance. Wind values are then cleared if
 * wind is hidden or off, and the address is cut at its first space.
 */
using CommunityToolkit.Mvvm.Input;
using FontAwesome5;
using SelreLin.Discovery;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Windows;
namespace SelreLin.App.ViewModel.Dialogs;

public class JudgeServerDialogVm : InputDialogVm
{
    /// <summary>
    /// Static, so one pair of defaults is shared by every instance in the process; Closing writes
    /// them and the constructor reads them.
    /// </summary>
    private static bool _defaultEnableWind = true;
    private static bool _defaultWindSpeed = true;

    private readonly ServiceSearchHelper _searchHelper = new();
    private readonly bool _showWind;
    private readonly bool _showEc;
    private string _judgePassword;
    private string _windAddress;
    private string _windPassword;
    private bool _enableWind;
    private bool _windSpeed;

    public JudgeServerDialogVm(bool showEc, bool showWind, string judgePassword, string windAddress, string windPassword)
    {
        _showEc = showEc;
        _showWind = showWind;
        JudgePassword = judgePassword;
        WindAddress = windAddress;
        WindPassword = windPassword;
        EnableWind = _defaultEnableWind;
        WindSpeed = _defaultWindSpeed;
        // The EnableWind setter rebuilds inputs only when the value changes; if the stored default
        // is false it returns early, so this call is what builds the list in that case.
        UpdateInputs();
    }

    public string JudgePassword
    {
        get => _judgePassword;
        set
        {
            // The static string.Equals accepts nulls; an equal value raises no change
            // notification.
            if (string.Equals(_judgePassword, value)) return;
            _judgePassword = value;
            OnPropertyChanged();
        }
    }

    public string WindAddress
    {
        get => _windAddress;
        set
        {
            if (string.Equals(_windAddress, value)) return;
            _windAddress = value;
            OnPropertyChanged();
        }
    }

    public string WindPassword
    {
        get => _windPassword;
        set
        {
            if (string.Equals(_windPassword, value)) return;
            _windPassword = value;
            OnPropertyChanged();
        }
    }

    public bool WindSpeed
    {
        get => _windSpeed;
        set
        {
            if (_windSpeed == value) return;
            _windSpeed = value;
            OnPropertyChanged();
        }
    }

    public bool EnableWind
    {
        get => _enableWind;
        set
        {
            if (_enableWind == value) return;
            _enableWind = value;
            OnPropertyChanged();
            // Rebuilding here is what adds or removes the wind address, password and speed fields
            // as the flag toggles.
            UpdateInputs();
        }
    }

    private void UpdateInputs()
    {
        // The list is emptied before refilling so repeated rebuilds do not duplicate fields.
        Inputs.Clear();
        AddInputs();
        InputsChanged();
    }

    private void AddInputs()
    {
        if (_showEc)
        {
            AddInput(new LabelDialogInput(R.T_ENABLE_JUDGE_SERVER.Get()));
            AddInput(new PasswordDialogInput(nameof(JudgePassword), Localization.Properties.R.F_PASSWORD.Get(), JudgePassword));
        }

        if (_showWind)
        {
            AddInput(new BoolDialogInput(nameof(EnableWind), Localization.Properties.R.F_ENABLE_WIND.Get(), 10));

            if (EnableWind)
            {
                // The address box and search button share one row; the button's column is sized
                // Auto, with 5 units of spacing.
                AddInput(new DialogInputGroup([
                        new TextDialogInput(nameof(WindAddress), R.F_ADDRESS.Get()),
                        new ButtonDialogInput(EFontAwesomeIcon.Solid_Search, null, new AsyncRelayCommand(SearchWindAddress))
                    ],
                    new GridLength?[] { null, GridLength.Auto },
                    spacing: 5));
                AddInput(new PasswordDialogInput(nameof(WindPassword), Localization.Properties.R.F_PASSWORD.Get(), WindPassword));
                AddInput(new BoolDialogInput(nameof(WindSpeed), R.F_WIND_SPEED.Get(), 10));
            }
        }
    }

    private async Task SearchWindAddress()
    {
        // The address is cleared first, so a search that returns null leaves it null.
        WindAddress = null;
        var result = await _searchHelper.Search("wind", null, FormatWindService);
        if (result != null)
            WindAddress = result.GetAddressAndHostname(null, FormatWindService);
    }

    protected override void Closing()
    {
        _searchHelper.Cancel();
        // Defaults are saved before the wind values are cleared, so they reflect the user's final
        // choice.
        _defaultEnableWind = EnableWind;
        _defaultWindSpeed = WindSpeed;
        if (!_showWind || !EnableWind)
        {
            WindAddress = null;
            WindPassword = null;
        }

        WindAddress = WindAddress?.Split(" ").FirstOrDefault();
    }

    private static string FormatWindService(Discovery.ServiceInfo x)
    {
        // Services with no data get a null display name.
        if (string.IsNullOrEmpty(x.Data))
            return null;

        try
        {
            // Default serializer options match property names case-sensitively, so the key must be
            // "Name"; a JSON null yields a null name.
            var data = JsonSerializer.Deserialize<WindServiceData>(x.Data);
            return data?.Name;
        }
        catch (Exception ex)
        {
            // Malformed data is logged and the service gets a null name instead of failing the
            // search.
            Log.Error(ex, "Could not deserialize wind service data");
            return null;
        }
    }

    private class WindServiceData
    {
        public string Name { get; set; }
    }
}
