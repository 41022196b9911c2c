/*
 * Lets the user choose which parts of a competition setup to copy. The constructor shows a fixed
 * list of keyed options as a multi-select list and preselects those whose key appears in the
 * passed array. On Closing, each selected key is switched on in a new CompetitionCopyOptions.
 * GetSelectedOptions returns the chosen keys, so a caller can pass them back in next time.
 */
using System.Collections;
using System.Linq;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.App.Business;

namespace SelreLin.App.ViewModel.Dialogs {
public class CopySetupDialogVm : InputDialogVm
{
    #region Member Variables

    public CompetitionCopyOptions Options { get; }

    private IList _selectedOptionsList;
    public IList SelectedOptionsList
    {
        get => _selectedOptionsList;
        set
        {
            if (Equals(_selectedOptionsList, value)) return;
            _selectedOptionsList = value;
            OnPropertyChanged(nameof(SelectedOptionsList));
        }
    }

    #endregion

    #region Constructor

    public CopySetupDialogVm(string[] selectedOptions)
    {
        // Key is what selectedOptions is matched against and what indexes Options. Label is only
        // the displayed text.
        var options = new[]
        {
            new CopyOption("Information", R.Info.Get()),
            new CopyOption("Logos", R.Logos.Get()),
            new CopyOption("Rounds", R.JudgingRounds.Get()),
            new CopyOption("Classes", R.Classes.Get()),
            new CopyOption("Teams", R.Teams.Get()),
            new CopyOption("MasterClasses", R.MasterClasses.Get()),
            new CopyOption("Officials", R.Officials.Get()),
            new CopyOption("Competitors", R.Competitors.Get()),
            new CopyOption("Laps", R.Laps.Get()),
            new CopyOption("MissingBibsJumping", R.MissingBibsJumping.Get()),
            new CopyOption("MissingBibsCombined", R.MissingBibsCombined.Get()),
        };

        AddInput(new MultiListDialogInput(nameof(SelectedOptionsList), R.Copy.Get(), options, nameof(CopyOption.Label)));

        // The selection follows the order of this array, not of selectedOptions. Keys that match
        // no option are ignored, and selectedOptions must not be null.
        SelectedOptionsList = options.Where(x => selectedOptions.Contains(x.Key)).ToList();

        Options = new CompetitionCopyOptions();
    }

    #endregion

    #region Member Functions

    public string[] GetSelectedOptions()
    {
        return SelectedOptionsList.Cast<CopyOption>().Select(x => x.Key).ToArray();
    }

    protected override void Closing()
    {
        var selectedOptions = GetSelectedOptions();

        // Only switches keys on; an unselected option keeps whatever a new CompetitionCopyOptions
        // holds.
        foreach (var key in selectedOptions)
        {
            Options[key] = true;
        }
    }

    #endregion

    private class CopyOption
    {
        public CopyOption(string key, string label)
        {
            Key = key;
            Label = label;
        }

        public string Key { get; }
        public string Label { get; }
    }
}
}
