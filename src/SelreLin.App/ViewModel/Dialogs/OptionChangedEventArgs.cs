/*
 * Carries a report option together with its new on/off value as the data of an option-change
 * event.
 */
using System;
using SelreLin.App.Reporting;

namespace SelreLin.App.ViewModel.Dialogs;

public class OptionChangedEventArgs : EventArgs
{
    public OptionChangedEventArgs(ReportOption option, bool value)
    {
        Option = option;
        Value = value;
    }

    public ReportOption Option { get; }
    public bool Value { get; }
}
