/*
 * Dialog input that lets the user pick classes either directly or indirectly by hill. It holds two
 * multi-select lists whose selections live in SelectedClassesList and SelectedHillsList. Two
 * toggle buttons switch which list is visible. GetSelectedClasses resolves the result according to
 * whichever mode was last active.
 */
using SelreLin.App.ViewModel.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace SelreLin.App.ViewModel.Dialogs.Controls
{
    internal class HillClassDialogInput : DialogInput
    {
        /// <summary>
        /// Static, so the chosen mode carries over to the next dialog and is shared by all
        /// instances; the same holds for the team flag, which each construction overwrites.
        /// </summary>
        private static bool _showHills;
        private static bool _teamCompetition;

        public HillClassDialogInput(IEnumerable<ClassVm> classes, bool teamCompetition)
            : base(null, null)
        {
            this._classes = classes.ToList();
            _teamCompetition = teamCompetition;

            // Classes are sorted by the order of their first counting round, then by K-point, then
            // by name. Null keys sort first, so classes without a counting round lead the list.
            var classObj = _classes
                .OrderBy(x => x.Model.FirstCountingClassRound?.Order)
                .ThenBy(x => x.Hill?.KPoint)
                .ThenBy(x => x.DisplayName)
                .ToList();

            var hillObj = _classes
                .Select(x => x.Hill)
                .DistinctNotNull()
                .OrderBy(x => x.Model.KPoint)
                .ThenBy(x => x.Name)
                .ToList();

            // Each list is given the name of the property that holds its selection.
            this._classList = new MultiListDialogInput(
                nameof(SelectedClassesList),
                null,
                classObj,
                displayMemberPath: "DisplayName");

            this._hillList = new MultiListDialogInput(
                nameof(SelectedHillsList),
                null,
                hillObj,
                displayMemberPath: "KPointString");

            // The mode decides the preselection: in hill mode all hills start selected and no
            // classes, otherwise all classes start selected.
            if (_showHills)
            {
                SelectedClassesList = new List<ClassVm>();
                SelectedHillsList = new List<HillVm>(hillObj);
            }
            else
            {
                SelectedClassesList = new List<ClassVm>(classObj);
                SelectedHillsList = new List<HillVm>();
            }
        }

        public IList SelectedClassesList { get; set; }
        public IList SelectedHillsList { get; set; }

        public ClassVm[] GetSelectedClasses()
        {
            if (_showHills)
            {
                // Keeps classes whose hill is among the selected hills, in the unsorted
                // constructor order. For example, classes A(K90), B(K120) and C(K90) with K90
                // selected give A and C.
                return _classes.Where(x => ((IEnumerable)SelectedHillsList)
                    .Cast<HillVm>()
                    .Contains(x.Hill)).ToArray();
            }
            else
            {
                return ((IEnumerable)SelectedClassesList).Cast<ClassVm>().ToArray();
            }
        }

        readonly List<ClassVm> _classes;
        readonly MultiListDialogInput _classList;
        readonly MultiListDialogInput _hillList;

        protected override FrameworkElement GetElement(Binding binding)
        {
            var classesElement = _classList.CreateElement(this);
            var hillsElement = _hillList.CreateElement(this);
            // The first button reads "Teams" instead of "Classes" for team competitions.
            var button1 = new ToggleButton { Content = _teamCompetition ? R.Teams.Get() : R.Classes.Get() };
            var button2 = new ToggleButton { Content = R.Hills.Get() };
            button1.Click += (a, b) => UpdateShowHills(false);
            button2.Click += (a, b) => UpdateShowHills(true);
            button2.SetValue(Grid.ColumnProperty, 1);
            // Applies the current mode once so the matching list and button state show before any
            // click.
            UpdateShowHills(_showHills);

            void UpdateShowHills(bool showHills)
            {
                // Writing the static mode here keeps GetSelectedClasses in step with the visible
                // list; the hidden list keeps its selection.
                _showHills = showHills;
                button1.IsChecked = !showHills;
                button2.IsChecked = showHills;
                classesElement.Visibility = _showHills ? Visibility.Collapsed : Visibility.Visible;
                hillsElement.Visibility = _showHills ? Visibility.Visible : Visibility.Collapsed;
            }

            return new StackPanel
            {
                Children =
                {
                    new Grid
                    {
                        Margin = new Thickness(0, 0, 0, 4),
                        ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                        Children = { button1, button2 }
                    },
                    classesElement,
                    hillsElement
                }
            };
        }
    }
}
