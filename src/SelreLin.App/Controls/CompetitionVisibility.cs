/*
 * Shows or collapses WPF elements and DataGrid columns to match the current competition. Attached
 * properties name competition types, combined formats and feature flags. Setting any of them
 * registers the target and recomputes its visibility at once. Framework elements are tracked in a
 * list only while loaded, while columns, which raise no Loaded event, are held by weak references.
 * A static subscription to the competition state's type and format change events recomputes every
 * tracked target. SettingBindingExtension is a binding whose source is the application settings.
 */
using SelreLin.App.Business;
using SelreLin.Core.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelreLin.App.Controls
{
    public static class CompetitionVisibility
    {
        /// <summary>
        /// Its monitor also guards InitializedColumns, so every access to either list locks this
        /// one object.
        /// </summary>
        private static readonly List<DependencyObject> InitializedObjects = [];
        /// <summary>
        /// Weak references let registered columns still be collected. Dead references are pruned on
        /// each competition change.
        /// </summary>
        private static readonly List<WeakReference<DataGridColumn>> InitializedColumns = [];
        /// <summary>
        /// This is the visibility applied when all conditions pass. When unset it is the enum
        /// default, Visible, because the metadata supplies only a callback. Every attached property
        /// here shares ValueChanged, so setting any of them, this one included, registers the
        /// target.
        /// </summary>
        public static readonly DependencyProperty DefaultVisibility = DependencyProperty.RegisterAttached(
            "DefaultVisibility", typeof(Visibility), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty HideOnProperty = DependencyProperty.RegisterAttached(
            "HideOn", typeof(CompetitionType?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty ShowOnProperty = DependencyProperty.RegisterAttached(
            "ShowOn", typeof(CompetitionType?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty HideOnCombinedProperty = DependencyProperty.RegisterAttached(
            "HideOnCombined", typeof(CombinedFormat?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty ShowOnCombinedProperty = DependencyProperty.RegisterAttached(
            "ShowOnCombined", typeof(CombinedFormat?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty RequireCStartProperty = DependencyProperty.RegisterAttached(
            "RequireCStart", typeof(bool?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty RequireCFinishProperty = DependencyProperty.RegisterAttached(
            "RequireCFinish", typeof(bool?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty RequireLapsProperty = DependencyProperty.RegisterAttached(
            "RequireLaps", typeof(bool?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        public static readonly DependencyProperty RequireTeamsProperty = DependencyProperty.RegisterAttached(
            "RequireTeams", typeof(bool?), typeof(CompetitionVisibility), new PropertyMetadata(ValueChanged));

        /// <summary>
        /// Runs once before first use. The handlers are static and nothing here detaches them, so
        /// tracked targets follow competition changes for the life of the app.
        /// </summary>
        static CompetitionVisibility()
        {
            CompetitionState.InstanceCompetitionTypeChanged += CompetitionPropertyChanged;
            CompetitionState.InstanceCombinedFormatChanged += CompetitionPropertyChanged;
        }

        /// <summary>
        /// Recomputes every loaded element and every live column from one state snapshot, dropping
        /// dead column references before the column pass.
        /// </summary>
        private static void CompetitionPropertyChanged(object sender, EventArgs e)
        {
            lock (InitializedObjects)
            {
                var state = CompetitionState.GetCurrentInstance();
                foreach (var obj in InitializedObjects)
                    UpdateVisibility(obj, state);
                InitializedColumns.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (var r in InitializedColumns)
                    if (r.TryGetTarget(out var column))
                        UpdateVisibility(column, state);
            }
        }

        /// <summary>
        /// Elements are not added to the list here; they are hooked to Loaded and Unloaded and join
        /// the list when Loaded fires. A column is added at once unless a live reference to the
        /// same column exists. Any other target throws, so these properties only work on framework
        /// elements and columns.
        /// </summary>
        private static void InitObject(DependencyObject d)
        {
            lock (InitializedObjects)
            {
                if (!InitializedObjects.Contains(d))
                {
                    if (d is FrameworkElement fe)
                    {
                        fe.Loaded += Object_Loaded;
                        fe.Unloaded += Object_Unloaded;
                    }
                    else if (d is DataGridColumn column)
                    {
                        if (!InitializedColumns.Exists(r => r.TryGetTarget(out var c) && c == column))
                            InitializedColumns.Add(new WeakReference<DataGridColumn>(column));
                    }
                    else
                        throw new ArgumentException("Not a FrameworkElement or DataGridColumn");
                }
            }
        }

        /// <summary>
        /// Visibility is reapplied on load because competition changes made while the element was
        /// unloaded were not delivered to it. The update runs outside the lock.
        /// </summary>
        private static void Object_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not DependencyObject obj)
                return;
            lock (InitializedObjects)
            {
                if (!InitializedObjects.Contains(obj))
                    InitializedObjects.Add(obj);
            }
            UpdateVisibility(obj, CompetitionState.GetCurrentInstance());
        }

        /// <summary>
        /// An unloaded element leaves the strong list, so it is neither updated nor kept alive by
        /// it. Its handlers stay attached, so it rejoins on the next Loaded.
        /// </summary>
        private static void Object_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not DependencyObject obj)
                return;
            lock (InitializedObjects)
            {
                InitializedObjects.Remove(obj);
            }
        }

        public static void SetDefaultVisibility(DependencyObject d, Visibility value) => d.SetValue(DefaultVisibility, value);

        public static Visibility GetDefaultVisibility(DependencyObject d) => (Visibility)d.GetValue(DefaultVisibility);

        public static void SetHideOn(DependencyObject d, CompetitionType? value) => d.SetValue(HideOnProperty, value);

        public static CompetitionType? GetHideOn(DependencyObject d) => (CompetitionType?)d.GetValue(HideOnProperty);

        public static void SetShowOn(DependencyObject d, CompetitionType? value) => d.SetValue(ShowOnProperty, value);

        public static CompetitionType? GetShowOn(DependencyObject d) => (CompetitionType?)d.GetValue(ShowOnProperty);

        public static void SetHideOnCombined(DependencyObject d, CombinedFormat? value) => d.SetValue(HideOnCombinedProperty, value);

        public static CombinedFormat? GetHideOnCombined(DependencyObject d) => (CombinedFormat?)d.GetValue(HideOnCombinedProperty);

        public static void SetShowOnCombined(DependencyObject d, CombinedFormat? value) => d.SetValue(ShowOnCombinedProperty, value);

        public static CombinedFormat? GetShowOnCombined(DependencyObject d) => (CombinedFormat?)d.GetValue(ShowOnCombinedProperty);

        public static void SetRequireCStart(DependencyObject d, bool? value) => d.SetValue(RequireCStartProperty, value);

        public static bool? GetRequireCStart(DependencyObject d) => (bool?)d.GetValue(RequireCStartProperty);

        public static void SetRequireCFinish(DependencyObject d, bool? value) => d.SetValue(RequireCFinishProperty, value);

        public static bool? GetRequireCFinish(DependencyObject d) => (bool?)d.GetValue(RequireCFinishProperty);

        public static void SetRequireLaps(DependencyObject d, bool? value) => d.SetValue(RequireLapsProperty, value);

        public static bool? GetRequireLaps(DependencyObject d) => (bool?)d.GetValue(RequireLapsProperty);

        public static void SetRequireTeams(DependencyObject d, bool? value) => d.SetValue(RequireTeamsProperty, value);

        public static bool? GetRequireTeams(DependencyObject d) => (bool?)d.GetValue(RequireTeamsProperty);

        /// <summary>
        /// Runs for any attached property change, including values set in XAML. For example, a
        /// column declaring HideOn becomes tracked and gets its visibility immediately.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InitObject(d);
            UpdateVisibility(d, CompetitionState.GetCurrentInstance());
        }

        /// <summary>
        /// All eight conditions are read fresh from the target, so changing any one of them
        /// re-evaluates the whole set.
        /// </summary>
        private static void UpdateVisibility(DependencyObject d, CompetitionState state)
        {
            var hideOn = GetHideOn(d);
            var showOn = GetShowOn(d);
            var hideOnCombined = GetHideOnCombined(d);
            var showOnCombined = GetShowOnCombined(d);
            var requireCStart = GetRequireCStart(d);
            var requireCFinish = GetRequireCFinish(d);
            var requireLaps = GetRequireLaps(d);
            var requireTeams = GetRequireTeams(d);

            var visibility = GetVisibility(state, hideOn, showOn, hideOnCombined, showOnCombined,
                requireCStart, requireCFinish, requireLaps, requireTeams)
                ? GetDefaultVisibility(d)
                : Visibility.Collapsed;

            // Framework elements are UIElements, but columns are not, so columns need their own
            // Visibility setter.
            if (d is UIElement ui)
                ui.Visibility = visibility;
            else if (d is DataGridColumn column)
                column.Visibility = visibility;
        }

        /// <summary>
        /// A condition left null imposes nothing, and each one that is set must hold. For example,
        /// ShowOn Combined with ShowOnCombined Gundersen on a combined Compact competition fails
        /// the format test and collapses the target.
        /// </summary>
        private static bool GetVisibility(CompetitionState state,
            CompetitionType? hideOn,
            CompetitionType? showOn,
            CombinedFormat? hideOnCombined,
            CombinedFormat? showOnCombined,
            bool? requireCStart,
            bool? requireCFinish,
            bool? requireLaps,
            bool? requireTeams)
        {
            // With no current competition state every target is collapsed.
            if (state is null)
                return false;

            var type = state.Competition.Type;
            var combined = state.Competition.CombinedFormat;
            var ccStart = state.Competition.CrossCountryStart;
            var ccFinish = state.Competition.CrossCountryFinish;
            var laps = state.Competition.EnableLaps;
            var teams = state.Competition.EnableTeams;

            if (requireCStart.HasValue && requireCStart != ccStart)
                return false;

            if (requireCFinish.HasValue && requireCFinish != ccFinish)
                return false;

            if (requireLaps.HasValue && requireLaps != laps)
                return false;

            if (requireTeams.HasValue && requireTeams != teams)
                return false;

            if (hideOn.HasValue && hideOn == type)
                return false;

            if (showOn.HasValue && showOn != type)
                return false;

            // Format filters only apply to combined competitions. For other types HideOnCombined
            // is ignored, while a set ShowOnCombined collapses the target, for example
            // ShowOnCombined MassStart on an individual competition.
            if (type == CompetitionType.Combined)
            {
                if (hideOnCombined.HasValue && hideOnCombined == combined)
                    return false;

                if (showOnCombined.HasValue && showOnCombined != combined)
                    return false;
            }
            else if (showOnCombined.HasValue) // not combined and relies on combined
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A markup binding preset to use Properties.Settings.Default as source with TwoWay mode, so
    /// its path names a setting and edits in the control write back to that settings object. Both
    /// constructors call Initialize, so the preset applies whichever form is written in XAML.
    /// </summary>
    public class SettingBindingExtension : Binding
    {
        public SettingBindingExtension()
        {
            Initialize();
        }

        public SettingBindingExtension(string path) : base(path)
        {
            Initialize();
        }

        private void Initialize()
        {
            Source = Properties.Settings.Default;
            Mode = BindingMode.TwoWay;
        }
    }
}
