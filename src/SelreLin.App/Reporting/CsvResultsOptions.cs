/*
 * Holds the CSV export settings as change-notifying properties and turns the chosen
 * competitor-count mode into a rank limit. Each setter raises PropertyChanged only when the new
 * value differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.MVVM;

namespace SelreLin.App.Reporting;

public class CsvResultsOptions : PropertyChangedBase
{
    /// <summary>
    /// Chooses how GetMaxRank limits the exported ranks.
    /// </summary>
    private NumCompetitorsMode _numCompetitorsMode;
    public NumCompetitorsMode NumCompetitorsMode
    {
        get => _numCompetitorsMode;
        set
        {
            if (_numCompetitorsMode == value)
                return;
            _numCompetitorsMode = value;
            OnPropertyChanged(nameof(NumCompetitorsMode));
        }
    }

    /// <summary>
    /// Used as the rank limit only in Custom mode.
    /// </summary>
    private int? _customNumCompetitors;
    public int? CustomNumCompetitors
    {
        get => _customNumCompetitors;
        set
        {
            if (_customNumCompetitors == value)
                return;
            _customNumCompetitors = value;
            OnPropertyChanged(nameof(CustomNumCompetitors));
        }
    }

    private string? _exercise;
    public string? Exercise
    {
        get => _exercise;
        set
        {
            if (_exercise == value)
                return;
            _exercise = value;
            OnPropertyChanged(nameof(Exercise));
        }
    }

    private string? _year;
    public string? Year
    {
        get => _year;
        set
        {
            if (_year == value)
                return;
            _year = value;
            OnPropertyChanged(nameof(Year));
        }
    }

    private string? _date;
    public string? Date
    {
        get => _date;
        set
        {
            if (_date == value)
                return;
            _date = value;
            OnPropertyChanged(nameof(Date));
        }
    }

    private string? _eventName;
    public string? EventName
    {
        get => _eventName;
        set
        {
            if (_eventName == value)
                return;
            _eventName = value;
            OnPropertyChanged(nameof(EventName));
        }
    }

    private string? _eventOrganizer;
    public string? EventOrganizer
    {
        get => _eventOrganizer;
        set
        {
            if (_eventOrganizer == value)
                return;
            _eventOrganizer = value;
            OnPropertyChanged(nameof(EventOrganizer));
        }
    }

    private Dictionary<string, string> _classNameMap = [];
    public Dictionary<string, string> ClassNameMap
    {
        get => _classNameMap;
        set
        {
            // The check compares references, so assigning another dictionary with equal content
            // still notifies, while editing the current dictionary in place raises nothing.
            if (Equals(_classNameMap, value))
                return;
            _classNameMap = value;
            OnPropertyChanged(nameof(ClassNameMap));
        }
    }

    /// <summary>
    /// Returns the highest rank to export, with null meaning no limit. OneThird rounds up and never
    /// goes below 3, so 10 entries give ceil(3.33) = 4 and 5 entries give ceil(1.67) = 2, raised to
    /// 3. Custom returns CustomNumCompetitors, which may be null, and any other mode returns 0.
    /// </summary>
    public int? GetMaxRank(int numEntries) => NumCompetitorsMode switch
    {
        NumCompetitorsMode.All => null,
        NumCompetitorsMode.Custom => CustomNumCompetitors,
        NumCompetitorsMode.OneThird => Math.Max(3, (int)Math.Ceiling(numEntries / 3d)),
        _ => 0,
    };
}
