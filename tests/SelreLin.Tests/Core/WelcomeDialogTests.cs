using System.Runtime.CompilerServices;
using SelreLin.Core.Net;
using SelreLin.Core.ViewModel;

namespace SelreLin.Tests.Core;

public class WelcomeDialogTests
{
    // The user goes through every dialog and presses OK; the WPF dialogs themselves are left out.
    private class ConfirmingWelcome : WelcomeDialogBase
    {
        public int Dialogs;
        protected override bool ShowUserDialog() { Dialogs++; return true; }
        /// <summary>
        /// Passes on the current licence state, so validation fails while no licence is active.
        /// </summary>
        protected override Task<bool> ShowLicenseDialog() { Dialogs++; return Task.FromResult(LicenseManager.IsLicenseActive); }
    }

    [Fact]
    public async Task LicenceValidationEndsRefused()
    {
        // built without its constructor, which starts the WPF part of the check
        var welcome = (ConfirmingWelcome)RuntimeHelpers.GetUninitializedObject(typeof(ConfirmingWelcome));

        Assert.False(await welcome.ValidateLicense());
        // The user dialog and the licence dialog are each shown once.
        Assert.Equal(2, welcome.Dialogs);
    }
}
