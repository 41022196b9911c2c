/*
 * One editable row of the compact seconds table: a rank and its seconds, each raising a change
 * notification only when the value differs.
 */
using SelreLin.MVVM;

namespace SelreLin.App.ViewModel.Dialogs.Settings;

internal class CompactSecondsVm : PropertyChangedBase
{
    public CompactSecondsVm(int rank, int seconds)
    {
        Rank = rank;
        Seconds = seconds;
    }

    public int Rank
    {
        get;
        set
        {
            if (field == value) return;

            field = value;
            OnPropertyChanged(nameof(Rank));
        }
    }

    public int Seconds
    {
        get;
        set
        {
            if (field == value) return;

            field = value;
            OnPropertyChanged(nameof(Seconds));
        }
    }
}
