/*
 * Runs the startup gate for the application. Outside the designer, it sets up the web session and
 * license manager, then on a background task switches to the UI dispatcher. There it validates the
 * license and opens the database, shuts the application down if either fails, and otherwise calls
 * the Start hook. Validation refreshes the license, signs in silently or through the user dialog
 * when none is active, and shows the license dialog for trials or missing licenses.
 */
using SelreLin.Core.Code;
using SelreLin.Core.Net;
using SelreLin.Core.Properties;
using SelreLin.Core.Services;
using SelreLin.Core.ViewModel.Dialogs;
using SelreLin.MVVM.Services;
using Serilog;
using System.Windows;
using System.Windows.Threading;
using SelreLin.Lib;

namespace SelreLin.Core.ViewModel;

public class WelcomeDialogBase
{
    protected WelcomeDialogBase()
    {
        // In the designer, nothing is initialized and no validation runs.
        if (Util.IsInDesignMode())
        {
            return;
        }

        Initialize();
        Task.Run(ValidateLicenseExit);
    }

    protected virtual void Start()
    {
    }

    private void Initialize()
    {
        // The session gets a login callback that runs the same sign-in flow, with warnings logged.
        WebSession.Instance.LoginFunction = () => SignIn();
        LicenseManager.Initialize(WebSession.Instance, true);
    }

    private async Task ValidateLicenseExit()
    {
        try
        {
            // Everything after this await runs on the application dispatcher, which the dialogs
            // and Shutdown rely on.
            await Application.Current.Dispatcher.SwitchTo();
            if (!await ValidateLicense() || !CoreApp.Instance.OpenDatabase())
            {
                Application.Current.Shutdown();
                return;
            }
            Start();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Validate license");
        }
    }

    internal async Task<bool> ValidateLicense()
    {
        // Refresh failures are logged and ignored, and the state LicenseManager already holds is
        // used.
        await TryGetLicense();
        if (LicenseManager.IsLicenseActive)
        {
            // An active full license passes straight away. An active trial passes only if the user
            // confirms through the license dialog and the license is active afterwards.
            return !LicenseManager.IsLicenseTrial || await ShowLicenseDialog();
        }

        if (!await SignIn(true))
        {
            return false;
        }

        await TryGetLicense();
        // && binds tighter than ||, so an active non-trial license passes. Any other state,
        // including an active trial, falls through to the license dialog.
        return LicenseManager.IsLicenseActive && !LicenseManager.IsLicenseTrial || await ShowLicenseDialog();
    }

    private async Task TryGetLicense()
    {
        try
        {
            await LicenseManager.UpdateLicenseAsync();
        }
        catch (Exception ex)
        {
            Log.Verbose(ex, "Could not get active license");
        }
    }

    private async Task<bool> SignIn(bool suppressLogging = false)
    {
        try
        {
            // Tries to authenticate without prompting first, and falls back to the interactive
            // user dialog on failure or exception.
            if (await WebSession.Instance.AuthenticateAsync(false))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            if (!suppressLogging)
            {
                Log.Warning(ex, "Could not sign in");
            }
        }

        return ShowUserDialog();
    }

    protected virtual async Task<bool> ShowLicenseDialog()
    {
        var service = new LicenseDialogService();
        var vm = await LicenseDialogVm.CreateAsync();
        // Passes only when the dialog closes with a true result and a license is active at that
        // point.
        return service.ShowDialog(Properties.R.License.Get(), vm) == true
            && LicenseManager.IsLicenseActive;
    }

    protected virtual bool ShowUserDialog()
    {
        var success = false;
        var service = new UserDialogService();
        var dialog = new UserDialogVm(Properties.Settings.Default.Email);
        // The dialog is queued on the dispatcher, and the success flag is written from inside that
        // callback.
        var promise = Application.Current.Dispatcher.BeginInvoke(() =>
        {
            success = service.ShowDialog(Properties.R.SignIn.Get(), dialog) == true;
        });

        // If the queued call has still not started after three seconds, it is aborted and sign-in
        // counts as failed, so this method never waits forever for a dialog that cannot open.
        if (promise.Wait(TimeSpan.FromSeconds(3)) == DispatcherOperationStatus.Pending)
        {
            Log.Warning("Detected user dialog deadlock");
            promise.Abort();
            return false;
        }

        // Once the dialog has started, this waits with no timeout for the user to close it.
        promise.Wait();
        if (success)
        {
            // A successful email is saved, so the next sign-in dialog opens with it filled in.
            Properties.Settings.Default.Email = dialog.Email;
            Properties.Settings.Default.Save();
        }

        return success;
    }
}
