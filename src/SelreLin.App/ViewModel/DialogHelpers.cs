/*
 * Shows a single-selection list of competitors, minus any passed in and sorted by full name, and
 * returns the one the user picks, or null otherwise.
 */
using System.Linq;
using SelreLin.App.ViewModel.Entities;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;

namespace SelreLin.App.ViewModel
{
    internal static class DialogHelpers
    {
        public static DataCompetitorVm SelectCompetitor(string title, params DataCompetitorVm[] except)
        {
            try
            {
                // Except drops the excluded competitors before sorting, so calling with no
                // arguments lists them all.
                ListDialogVm<DataCompetitorVm> ListDialogViewModel =
                    new ListDialogVm<DataCompetitorVm>(EntityRepository.Instance.DataCompetitors.Except(except).OrderBy(x => x.Fullname), nameof(DataCompetitorVm.Fullname), ListSelectionMode.Single, null, x => x.Fullname);

                // Any result other than true, such as a cancelled dialog, falls through to the
                // null return.
                if (new ListDialogService().ShowDialog(title, ListDialogViewModel) == true)
                {
                    return ListDialogViewModel.SelectedItem;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, so callers only ever see null.
                Log.Error(ex, "Select competitor");
            }

            return null;
        }
    }
}
