/*
 * Backs the EULA window. Accepting closes the window and shows the splash screen, declining only
 * closes it, and ShutdownApp ends the application unless accepting ran last.
 */
using System;
using System.Windows.Input;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;

namespace Ixremex.UI.Wpf.ViewModels;

internal class EulaViewModel
{
    public ICommand AcceptEula { get; }
    public ICommand DeclineEula { get; }
    private bool _shutdownApp = true;

    public EulaViewModel(Action closeWindow, SplashScreenPresenter splashScreenPresenter)
    {
        AcceptEula = new RelayCommand(args =>
        {
            // When closeWindow is null the comparison is null > 0, which is false, so the command
            // does nothing.
            if (closeWindow?.GetInvocationList()?.Length > 0)
            {
                _shutdownApp = false;
                closeWindow();
                splashScreenPresenter.Show();
            }
        }, null);

        DeclineEula = new RelayCommand(args =>
        {
            if (closeWindow?.GetInvocationList()?.Length > 0)
            {
                _shutdownApp = true;
                closeWindow();
            }
        }, null);
    }

    public void ShutdownApp()
    {
        if (_shutdownApp)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
