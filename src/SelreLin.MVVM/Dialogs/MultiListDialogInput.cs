using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SelreLin.UI.Controls;

namespace SelreLin.MVVM.Dialogs
{
    /// <summary>
    /// Represents a specialized dialog input control that displays a multi-select list of items.
    /// Used in dialog boxes where users can select multiple items from a list.
    /// </summary>
    public class MultiListDialogInput : DialogInput
    {
        /// <summary>
        /// Initializes a new instance of the MultiListDialogInput class.
        /// </summary>
        /// <param name="selectedItemsPath">The property path that binds to the collection of selected items.</param>
        /// <param name="label">The label or prompt displayed above the list.</param>
        /// <param name="items">The collection of items to display in the list.</param>
        /// <param name="displayMemberPath">Optional. The property path to use when displaying items in the list. If null, uses the default ToString() representation.</param>
        public MultiListDialogInput(string selectedItemsPath, string label, IEnumerable items, string displayMemberPath = null)
            : base(selectedItemsPath, label)
        {
            // The items are copied once at construction, so later changes to the caller's
            // collection do not reach the list. A null items argument throws here.
            ItemsSource = new ObservableCollection<object>(items.Cast<object>());
            DisplayMemberPath = displayMemberPath;
        }

        /// <summary>
        /// Gets the collection of items available in the multi-select list.
        /// </summary>
        public ObservableCollection<object> ItemsSource { get; }

        /// <summary>
        /// Gets the property path to use when displaying items in the list.
        /// </summary>
        public string? DisplayMemberPath { get; }

        /// <summary>
        /// Creates the UI element representing the multi-select list and its controls.
        /// </summary>
        /// <param name="binding">The data binding to associate with the control.</param>
        /// <returns>A FrameworkElement containing the multi-select list and its controls.</returns>
        protected override FrameworkElement GetElement(Binding binding)
        {
            StackPanel wrapper = new() { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Top };
            MultiSelectListBox list = new() { ItemsSource = ItemsSource, DisplayMemberPath = DisplayMemberPath, MinHeight = 132, MaxHeight = 308 };
            StackPanel buttons = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 5, 0, 0) };
            // FindResource throws if the key is missing from application resources, and a resource
            // that is not a Style leaves the default style.
            Button btnSelectAll = new() { Style = Application.Current.FindResource("AddButtonSmall") as Style };
            Button btnDeselectAll = new() { Style = Application.Current.FindResource("RemoveButtonSmall") as Style, Margin = new Thickness(2, 0, 0, 0) };

            // Multiple mode lets a plain click toggle an item without holding Ctrl.
            list.SelectionMode = SelectionMode.Multiple;
            list.SetBinding(MultiSelectListBox.SelectedItemsListProperty, binding);
            list.SelectionChanged += (_, _) => TriggerValueChanged();

            // Assigns list.Items, the control's item view, rather than ItemsSource, so everything
            // the list currently shows becomes selected.
            btnSelectAll.Click += (_, _) => list.SetValue(MultiSelectListBox.SelectedItemsListProperty, list.Items);
            // An empty array clears the selection; it is not null, so consumers still receive a
            // collection.
            btnDeselectAll.Click += (_, _) => list.SetValue(MultiSelectListBox.SelectedItemsListProperty, Array.Empty<object>());

            buttons.Children.Add(btnSelectAll);
            buttons.Children.Add(btnDeselectAll);

            // The list is added first so the buttons sit beneath it.
            wrapper.Children.Add(list);
            wrapper.Children.Add(buttons);

            return wrapper;
        }
    }
}
