/*
 * Keeps the text typed into a time field next to its parsed value, so invalid text survives
 * re-reads of the bound value. SetInput parses new text and records whether it was valid.
 * TrySetValue formats the model value only while the last input was valid, otherwise returning the
 * stored text.
 */
using System;
using System.Globalization;

namespace SelreLin.App.ViewModel;

internal class TimeStringHelper
{
    private string? _timeString = null;
    private bool _timeInvalid;
    private readonly string[] _timeFormats = ["HH:mm:ss", "HH:mm:ss.f"];

    public string? TrySetValue(TimeSpan? value, string format = "hh\\:mm\\:ss\\.f")
    {
        if (!_timeInvalid)
            _timeString = value?.ToString(format, CultureInfo.InvariantCulture);

        return _timeString;
    }

    public string? TrySetValue(TimeOnly? value, string format = "HH:mm:ss.f")
    {
        if (!_timeInvalid)
            _timeString = value?.ToString(format, CultureInfo.InvariantCulture);

        return _timeString;
    }

    public bool SetInput(string? input, out TimeSpan? time)
    {
        var res = SetInput(input, out TimeOnly? value);
        time = value?.ToTimeSpan();
        return res;
    }

    public bool SetInput(string? input, out TimeOnly? time)
    {
        time = null;
        // Unchanged text returns false with a null time. Null text clears the invalid flag and
        // returns true.
        if (input != _timeString)
        {
            _timeString = input;
            if (input == null)
            {
                _timeInvalid = false;
                time = null;
                return true;
            }

            // "09:05:30" and "09:05:30.5" parse, while "9:05" fails and marks the text invalid.
            var res = TimeOnly.TryParseExact(input, _timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly val);
            _timeInvalid = !res;
            if (res) time = val;
            return res;
        }
        return false;
    }
}
