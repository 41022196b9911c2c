/*
 * Main window that registers itself with the single-instance helper and lets its view model decide
 * whether the application may close.
 */
using SelreLin.App.ViewModel.Pages;
using SelreLin.MVVM.Util;
using Serilog;
using System;
using System.ComponentModel;
using System.Windows;

namespace SelreLin.App.View.Pages;

/// <summary>
/// Interaction logic for MainView.xaml
/// </summary>
public partial class MainView : Window
{
    public MainView()
    {
        InitializeComponent();

        SingleApplicationInstance.SetWindow(this);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Closing is always cancelled because the check is asynchronous. Shutdown follows later
        // only when TryClose agrees or throws.
        e.Cancel = true;

        _ = TryCloseAsync();
    }

    private async System.Threading.Tasks.Task TryCloseAsync()
    {
        try
        {
            if (!await ((MainViewModel)DataContext).TryClose())
            {
                return;
            }

            Log.Information("Closing application");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Closing application");
        }

        Application.Current.Shutdown();
    }
}
