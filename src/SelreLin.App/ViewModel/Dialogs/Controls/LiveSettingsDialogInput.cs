/*
 * Dialog input that chooses between separate and combined live output, with a multi-select list of
 * classes to combine. The static mode starts from the constructor argument and is then changed by
 * two toggle buttons. GetSelectedClasses yields the chosen classes only in combined mode.
 */
using SelreLin.App.ViewModel.Entities;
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
    internal class LiveSettingsDialogInput : DialogInput
    {
        private static bool _showCombined;

        public LiveSettingsDialogInput(IEnumerable<ClassVm> classes, IEnumerable<ClassVm> selectedClasses, bool showCombined, bool hideItems)
            : base(null, null)
        {
            // Materialized so the emptiness check and the list do not enumerate the source twice.
            classes = classes.ToList();
            // With no classes, the list stays hidden in both modes, though the buttons still show.
            this._hideItems = hideItems || !classes.Any();
            _showCombined = showCombined;

            this._combinedList = new MultiListDialogInput(
                nameof(SelectedClassesList),
                null,
                classes,
                displayMemberPath: "DisplayName");

            SelectedClassesList = new List<ClassVm>(selectedClasses);
        }

        public IList SelectedClassesList { get; set; }

        public ClassVm[] GetSelectedClasses()
        {
            if (_showCombined)
            {
                return ((IEnumerable)SelectedClassesList).Cast<ClassVm>().ToArray();
            }
            else
            {
                // Separate mode reports no classes even if some are still selected in the hidden
                // list.
                return [];
            }
        }

        readonly MultiListDialogInput _combinedList;
        readonly bool _hideItems;

        protected override FrameworkElement GetElement(Binding binding)
        {
            var combinedElement = _combinedList.CreateElement(this);
            var button1 = new ToggleButton { Content = R.Separately.Get() };
            var button2 = new ToggleButton { Content = R.Combined.Get() };
            button1.Click += (a, b) => UpdateShowCombined(false);
            button2.Click += (a, b) => UpdateShowCombined(true);
            button2.SetValue(Grid.ColumnProperty, 1);
            UpdateShowCombined(_showCombined);

            void UpdateShowCombined(bool showCombined)
            {
                _showCombined = showCombined;
                button1.IsChecked = !showCombined;
                button2.IsChecked = showCombined;
                // The list appears only in combined mode, and never when items are hidden.
                combinedElement.Visibility = _hideItems == false && showCombined ? Visibility.Visible : Visibility.Collapsed;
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
                    combinedElement
                }
            };
        }
    }
}
