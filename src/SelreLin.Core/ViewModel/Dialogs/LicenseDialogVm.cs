/*
 * Backs the license dialog: it shows the trial state and offers buy, sign-out, activate and
 * start-trial commands. CreateAsync has to be used because the trial license is fetched
 * asynchronously before construction. Activation closes the dialog with a true result when it
 * succeeds and otherwise shows an error message.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Core.Code;
using SelreLin.Core.Net;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using System.Threading.Tasks;
using System;
using SelreLin.Core.Properties;

namespace SelreLin.Core.ViewModel.Dialogs;

public partial class LicenseDialogVm : ViewModelBase, IDialogResultVmHelper
{
    private readonly LicenseInfo _trialLicense;
    private string _licenseError;

    public static async Task<LicenseDialogVm> CreateAsync()
    {
        LicenseInfo trialLicense = null;
        try
        {
            // If fetching the trial fails, the current license is used instead, but only when it
            // is itself a trial. Otherwise the dialog works with no trial at all.
            trialLicense = await LicenseManager.GetTrialLicenseAsync();
        }
        catch
        {
            if (LicenseManager.IsLicenseTrial)
            {
                trialLicense = LicenseManager.CurrentLicense;
            }
        }

        return new LicenseDialogVm(trialLicense);
    }

    private LicenseDialogVm(LicenseInfo trialLicense)
    {
        _trialLicense = trialLicense;
    }

    /// <summary>
    /// Every trial property tolerates a null trial: 0 days left, not started, not ended and not
    /// enabled.
    /// </summary>
    public int TrialDaysLeft => _trialLicense?.DaysLeft ?? 0;

    public bool TrialStarted => _trialLicense?.StartTime != null;

    public bool TrialEnded => _trialLicense?.Expired ?? false;

    /// <summary>
    /// A trial can be used only when it has not expired and is either not bound to a machine or
    /// bound to this machine's hardware ID.
    /// </summary>
    public bool TrialEnabled => _trialLicense != null &&
        !_trialLicense.Expired &&
        (_trialLicense.HardwareID == null || _trialLicense.HardwareID == HardwareId.Get());

    public string TrialButtonText => TrialStarted
        ? R.ContinueTrial.Get()
        : R.StartTrial.Get();

    public string LicenseError
    {
        get => _licenseError;
        set
        {
            if (_licenseError != value)
            {
                _licenseError = value;
                OnPropertyChanged(nameof(LicenseError));
            }
        }
    }

    public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

    [RelayCommand]
    private void Buy()
    {
        Web.NavigateToBuyPage();
    }

    [RelayCommand]
    private void SignOut()
    {
        // Signing out restarts the application rather than resetting this dialog.
        WebSession.Instance.SignOut();
        Util.Restart();
    }

    [RelayCommand]
    private Task ActivateAsync()
    {
        return ActivateAsync(false);
    }

    [RelayCommand]
    private Task ActivateTrialAsync()
    {
        return ActivateAsync(true);
    }

    private async Task ActivateAsync(bool trial)
    {
        // Returns without doing anything while validation errors are present.
        if (HasError)
        {
            return;
        }

        // An already active trial is applied locally and the dialog closes without contacting the
        // license server.
        if (trial && _trialLicense?.Active == true)
        {
            LicenseManager.SetLicense(_trialLicense);
            RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
            return;
        }

        try
        {
            // When activation ends with a license that is neither active nor expired, the dialog
            // stays open and LicenseError keeps its previous text. Any exception shows the generic
            // activation error.
            await LicenseManager.ActivateLicenseAsync(trial);
            if (LicenseManager.IsLicenseActive)
            {
                RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
            }
            else if (LicenseManager.IsLicenseExpired)
            {
                LicenseError = R.MsgLicenseExpired.Get();
            }
        }
        catch
        {
            LicenseError = R.MsgActivationError.Get();
        }
    }
}
