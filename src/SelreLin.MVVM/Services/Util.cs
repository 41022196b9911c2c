/*
 * Small application helpers for detecting the design-time host and for restarting the program.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace SelreLin.MVVM.Services;

public static class Util
{
    public static bool IsInDesignMode() => DesignerProperties.GetIsInDesignMode(new DependencyObject());

    /// <summary>Starts the program anew and ends this instance.</summary>
    public static void Restart()
    {
        // The new instance starts before this one shuts down, so both run side by side for a short
        // time.
        Process.Start(Environment.ProcessPath ?? throw new InvalidOperationException("No process path"));
        Application.Current.Shutdown();
    }
}
