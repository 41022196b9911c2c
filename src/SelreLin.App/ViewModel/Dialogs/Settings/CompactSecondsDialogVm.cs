/*
 * Edits a table of seconds for ranks 1 to 40, shown as two columns of twenty rows. Load fills both
 * columns from an array, using 0 where CompactSeconds.Lookup finds no entry, and Reset reloads the
 * defaults into the rows only. Submit writes the 40 values back in rank order into the shared
 * CompactSeconds object and the saved user settings, then asks to close with a positive result.
 * Cancel closes without storing anything.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using System;
using System.Diagnostics.CodeAnalysis;

namespace SelreLin.App.ViewModel.Dialogs.Settings;

internal partial class CompactSecondsDialogVm : PropertyChangedBase, IDialogResultVmHelper
{
    private readonly CompactSeconds _compactSeconds;

    public CompactSecondsDialogVm(CompactSeconds compactSeconds)
    {
        _compactSeconds = compactSeconds;
        Load(_compactSeconds.List);
    }

    public ObservableCollection<CompactSecondsVm> Items1 { get; } = new ObservableCollection<CompactSecondsVm>();
    public ObservableCollection<CompactSecondsVm> Items2 { get; } = new ObservableCollection<CompactSecondsVm>();

    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    private void Load(int[] list)
    {
        Items1.Clear();
        Items2.Clear();

        for (var i = 1; i <= 20; i++)
            Items1.Add(new CompactSecondsVm(i, CompactSeconds.Lookup(list, i) ?? 0));
        for (var i = 21; i <= 40; i++)
            Items2.Add(new CompactSecondsVm(i, CompactSeconds.Lookup(list, i) ?? 0));
    }

    [RelayCommand]
    private void Reset()
    {
        Load(CompactSeconds.DefaultList);
    }

    [RelayCommand]
    private void Submit()
    {
        // Putting Items1 before Items2 keeps the array in rank order, with index 0 for rank 1 and
        // always 40 entries.
        _compactSeconds.List = Items1.Concat(Items2).Select(x => x.Seconds).ToArray();

        var settings = SelreLin.App.Properties.Settings.Default;
        settings.CompactSeconds = _compactSeconds.Serialize();
        settings.Save();

        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
    }
}
