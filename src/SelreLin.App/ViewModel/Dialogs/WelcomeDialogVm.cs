/*
 * Forces off the FIS, start-light and Ewoxx settings when the license lacks the matching feature,
 * saves the settings, then opens the main view.
 */
using SelreLin.App.Properties;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Pages;
using SelreLin.Core.Net;
using SelreLin.Core.ViewModel;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class WelcomeDialogVm : WelcomeDialogBase
    {
        protected override void Start()
        {
            if (!LicenseManager.HasFeature(LicenseFeature.IntegratedFis))
            {
                Properties.Settings.Default.EnableFis = false;
            }

            if (!LicenseManager.HasFeature(LicenseFeature.StartLight))
            {
                Properties.Settings.Default.EnableStartLights = false;
            }

            if (!LicenseManager.HasFeature(LicenseFeature.Ewoxx))
            {
                Properties.Settings.Default.EnableEwoxx = false;
            }

            // Saving writes the forced-off flags to the stored settings, not only to the in-memory
            // copy.
            Properties.Settings.Default.Save();
            var dialog = new MainViewDialogService();
            dialog.Show(string.Empty, new MainViewModel());
        }
    }
}
