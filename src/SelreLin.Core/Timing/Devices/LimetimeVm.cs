/*
 * View model for a Limetime device. It runs in start/stop mode and needs a race to be selected
 * before it can start. The constructor asks the user to pick a race and then tries an automatic
 * connect; any failure is logged and shown. The detail line shows "race not selected" until a race
 * is chosen.
 */
using System.Diagnostics.CodeAnalysis;
using FontAwesome5;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.ViewModel;
using SelreLin.MVVM;
using SelreLin.MVVM.Dialogs;
using SelreLin.Net.Communication;
using SelreLin.Timing.Devices;
using Serilog;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class LimetimeVm : TimingDeviceVm<LimetimeDevice>
{
    public LimetimeVm( LimetimeDevice device ) : base( device )
    {
        StartStopMode = true;

        UpdateDetailString();

        // SelectRace handles Limetime errors itself, so this catch gets other failures, for
        // example from the device while connecting. Connect(true) is silent when no race was
        // picked.
        try
        {
            SelectRace();
            Connect( true );
        }
        catch ( Exception ex )
        {
            Log.Error( ex, "Create Limetime" );
            Common.ShowErrorDialog( ex );
        }
    }

    protected override IEnumerable<TimingDeviceAction> GenerateActions()
    {
        yield return new TimingDeviceAction( true, SelectRace, R.SelectRace.Get(), EFontAwesomeIcon.Solid_FlagCheckered );
        yield return new TimingDeviceAction( Device.RaceSelected, GetResults, R.Update.Get(), EFontAwesomeIcon.Solid_ListUl );
    }

    /// <summary>
    /// Starts the device only when a race is set. Without a race, a manual start shows a message
    /// and an automatic one does nothing.
    /// </summary>
    protected override void OnConnect( bool automatic )
    {
        if ( Device.RaceSelected )
            base.OnConnect( automatic );
        else if ( !automatic )
            System.Windows.MessageBox.Show( R.RaceNotSelected.Get() );
    }

    private void SelectRace()
    {
        LimetimeClient.ListEntry[] list;

        try
        {
            // On a Limetime error its message is shown, or an empty string when it has none, and
            // the current race is left unchanged.
            list = Device.LimetimeClient.GetList();
        }
        catch ( LimetimeClient.LimetimeException lex )
        {
            Common.ShowErrorDialog( lex.LimetimeMessage ?? "" );
            return;
        }

        // Lists races newest first; "DisplayName" is the ListEntryVm property that supplies each
        // row's text.
        var vm = new ListDialogVm<ListEntryVm>( list.OrderByDescending( x => x.StartDateTime ).Select( x => new ListEntryVm( x ) ), "DisplayName" );
        var ret = new ListDialogService().ShowDialog( R.SelectCompetition.Get(), vm );

        if ( ret == true )
        {
            // Stops the device before switching races and does not restart it; the user must start
            // again for the new race.
            Disconnect();
            // Confirming with no selected item throws instead of setting a null race.
            Device.SetRace( vm.SelectedItem?.Entry ?? throw new InvalidOperationException() );
        }

        // Runs even when the dialog is cancelled or no race is picked.
        UpdateDetailString();
    }

    private void GetResults()
    {
        Device.GetResults();
    }

    private class ListEntryVm
    {
        public ListEntryVm( LimetimeClient.ListEntry entry ) => Entry = entry;

        public LimetimeClient.ListEntry Entry { get; }

        /// <summary>
        /// Short date then the race's primary name, or an empty name part when Race is null.
        /// </summary>
        public string DisplayName => $"{Entry.StartDateTime:d} {Entry.Race?.DisplayNamePrimary}";
    }

    private void UpdateDetailString()
    {
        // Null clears the detail line once a race is selected.
        DetailString = Device.RaceSelected ? null : R.RaceNotSelected.Get();
    }
}
