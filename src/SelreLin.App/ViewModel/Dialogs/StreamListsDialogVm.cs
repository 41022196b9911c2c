/*
 * Builds a dialog in which the user picks one round and a set of classes with their hills. The
 * constructor orders the rounds and classes, adds a round picker and a combined hill and class
 * input, and preselects the current round and classes. Callers then read SelectedRound,
 * GetSelectedClasses and GetAllSelected, which draw on the preselected state or on later edits.
 */
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.ViewModel.Dialogs.Controls;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class StreamListsDialogVm : InputDialogVm
    {
        private readonly HillClassDialogInput _listInput;
        private object? _roundObject;

        public StreamListsDialogVm(bool teamCompetition,
            RoundVm? currentRound, ClassVm[] currentClasses,
            IEnumerable<RoundVm> rounds, IEnumerable<ClassVm> classes)
        {
            // The sequence is turned into a list so that it can be sorted here and then handed to
            // the hill and class input without the source being enumerated twice.
            classes = classes.ToList();
            Rounds = rounds.OrderBy(x => x.OrderIndex).InsertNullModel().ToArray();
            // Classes whose first counting round is missing have a null key, and null sorts before
            // any number; for example, keys 2, null and 1 give the order null, 1, 2.
            Classes = classes.OrderBy(x => x.Model.FirstCountingClassRound?.Order).Cast<object>().ToArray();

            AddInput(new ItemDialogInput(
                nameof(RoundObject), R.round.Get(), Rounds,
                nameof(RoundVm.Name))
            );
            _listInput = new HillClassDialogInput(classes, teamCompetition);
            AddInput(_listInput);
            // With current classes present, both the classes and the hills taken from them are
            // preselected; otherwise both lists start empty rather than null.
            if (currentClasses.Any())
            {
                _listInput.SelectedClassesList = new List<ClassVm>(currentClasses);
                _listInput.SelectedHillsList = currentClasses.Select(x => x.Hill).DistinctNotNull().ToList();
            }
            else
            {
                _listInput.SelectedClassesList = new List<ClassVm>();
                _listInput.SelectedHillsList = new List<HillVm>();
            }

            RoundObject = currentRound;
        }


        public object[] Rounds { get; }
        public object[] Classes { get; }

        /// <summary>
        /// Round choice held as object because the round list is built as an object array;
        /// SelectedRound gives the typed view of it.
        /// </summary>
        public object? RoundObject
        {
            get => _roundObject;
            set
            {
                if (Equals(_roundObject, value)) return;
                _roundObject = value;
                // SelectedRound is derived from RoundObject, so both are announced whenever the
                // choice changes.
                OnPropertyChanged(nameof(SelectedRound));
                OnPropertyChanged(nameof(RoundObject));
            }
        }

        /// <summary>
        /// Yields null for any entry that is not a RoundVm, including when no round is chosen.
        /// </summary>
        public RoundVm? SelectedRound => RoundObject as RoundVm;

        public ClassVm[] GetSelectedClasses()
        {
            return _listInput.GetSelectedClasses();
        }

        /// <summary>
        /// An empty selection counts as all selected. With 4 classes, picking 0 or 4 gives true and
        /// picking 2 gives false; only the counts are compared, not which classes they are.
        /// </summary>
        public bool GetAllSelected()
        {
            var classes = GetSelectedClasses();
            return (classes.Length == Classes.Length || classes.Length == 0);
        }
    }
}
