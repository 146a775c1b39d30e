/*
 * Shows a splash window describing the stored license and, after a countdown of 5, opens the
 * dashboard and closes itself. The constructor loads the license with the certificate provider's
 * public key and maps its status to the flags, texts and version passed to the view model. Show
 * starts the countdown only after the window is up.
 */
using System;
using Ixremex.Application.License;
using Ixremex.Application.Providers;
using Ixremex.UI.Wpf.Services.CountdownTimer;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Presenters;

internal sealed class SplashScreenPresenter : Abstraction.BasePresenter<SplashScreen>
{
    private readonly DashboardPresenter _dashboardPresenter;
    private readonly ICountdownTimer _countdownTimer;

    public SplashScreenPresenter(DashboardPresenter dashboardPresenter, ICountdownTimer countdownTimer)
    {
        _dashboardPresenter = dashboardPresenter;
        _countdownTimer = countdownTimer;
        // The license is read once, at construction. The splash text does not follow any license
        // change made while the window is open.
        View.DataContext = GetViewModel();
    }

    /// <summary>
    /// Any status other than NotFound, Active, Invalid or ViolationDetected falls through to the
    /// "License expired" text.
    /// </summary>
    private SplashScreenViewModel GetViewModel()
    {
        var license = LicenseManager.LoadLicense(CertProvider.GetPublicKey());

        // Across the branches, the first flag is false only for NotFound and the second flag is
        // true only for Active. Every branch passes the same version text.
        if (license.Item1 == LicenseManager.LicenseStatus.NotFound)
        {
            // With no license, the issuer and end-user texts are both empty.
            return new SplashScreenViewModel(false, false, "", "", "License not found", "ver. 2.3.0");
        }

        if (license.Item1 == LicenseManager.LicenseStatus.Active)
        {
            // ExpiresAt is read as DateTime ticks and formatted as a short date in the current
            // culture. The null-forgiving operators assume an Active status always carries a payload.
            return new SplashScreenViewModel(true, true, license.Item2?.Payload?.Issuer,
                "This software is licensed for \n" + (license.Item2?.Payload?.EndUser ?? string.Empty).ToUpperInvariant(),
                $"License expires on {new DateTime(license.Item2!.Payload!.ExpiresAt):d} UTC", "ver. 2.3.0");
        }

        if (license.Item1 == LicenseManager.LicenseStatus.Invalid)
        {
            // For this and the later statuses the payload may be missing. In that case the
            // null-conditional reads leave the issuer null and the end-user line ending in an
            // empty name.
            return new SplashScreenViewModel(true, false, license.Item2?.Payload?.Issuer,
                "This software is licensed for \n" + (license.Item2?.Payload?.EndUser ?? string.Empty).ToUpperInvariant(),
                "License is invalid", "ver. 2.3.0");
        }

        if (license.Item1 == LicenseManager.LicenseStatus.ViolationDetected)
        {
            return new SplashScreenViewModel(true, false, license.Item2?.Payload?.Issuer,
                "This software is licensed for \n" + (license.Item2?.Payload?.EndUser ?? string.Empty).ToUpperInvariant(),
                "License violated!", "ver. 2.3.0");
        }

        return new SplashScreenViewModel(true, false, license.Item2?.Payload?.Issuer, 
            "This software is licensed for \n" + (license.Item2?.Payload?.EndUser ?? string.Empty).ToUpperInvariant(),
            "License expired", "ver. 2.3.0");
    }

    /// <summary>
    /// Because this is async void, Show returns to its caller at the await, and an exception from
    /// the countdown is not passed back to that caller.
    /// </summary>
    public override async void Show()
    {
        base.Show();

        // The dashboard is shown before the splash closes, so a window stays open throughout. This
        // matters when the application shuts down on its last window closing.
        await _countdownTimer.Countdown(5, () =>
        {
            _dashboardPresenter.Show();
            Close();
        });
    }
}
