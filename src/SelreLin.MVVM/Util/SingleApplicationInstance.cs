using System.Diagnostics;
using System.Windows;

namespace SelreLin.MVVM.Util;

/// <summary>
/// Keeps the program to one instance: a second start brings the first one's window to the front and ends.
/// </summary>
public static class SingleApplicationInstance
{
    private static EventWaitHandle? _signal;

    public static void SetWindow(Window window)
    {
        if (_signal != null)
            return;

        _signal = new EventWaitHandle(false, EventResetMode.AutoReset, "SelreLin." + Process.GetCurrentProcess().ProcessName, out var createdNew);
        if (!createdNew)
        {
            _signal.Set();
            Application.Current.Shutdown();
            return;
        }

        ThreadPool.RegisterWaitForSingleObject(_signal, (_, _) => window.Dispatcher.BeginInvoke(() =>
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }), null, Timeout.Infinite, false);
    }
}
