/*
 * Attached property that executes its command with a null parameter when the element raises
 * Loaded. The command is read at load time, so the latest value set is the one that runs.
 */
using System.Windows;
using System.Windows.Input;

namespace SelreLin.App.View;

/// <summary>Runs a view model command once its view has loaded (the report dialog's LoadedCommand).</summary>
public static class LoadedBehavior
{
    /// <summary>
    /// The handler is removed before it is added, so setting the command again never attaches Run
    /// twice to the same element.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(LoadedBehavior), new PropertyMetadata(null, (d, _) =>
        {
            ((FrameworkElement)d).Loaded -= Run;
            ((FrameworkElement)d).Loaded += Run;
        }));

    public static ICommand? GetCommand(DependencyObject d) => (ICommand?)d.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject d, ICommand? value) => d.SetValue(CommandProperty, value);

    private static void Run(object sender, RoutedEventArgs e) => GetCommand((DependencyObject)sender)?.Execute(null);
}
