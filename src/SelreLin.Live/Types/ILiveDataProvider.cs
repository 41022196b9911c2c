/*
 * Source of live data snapshots that raises DataChanged when the data changes.
 */
namespace SelreLin.Live.Types;

public interface ILiveDataProvider
{
    event EventHandler<LiveDataChangedEventArgs>? DataChanged;
    LiveDataChangedEventArgs? GetLastData();
}
