/*
 * Shows the EULA with a view model built from the close callback and a SplashScreenPresenter
 * resolved from the container. ShutdownApp runs whenever the window raises Closing.
 */
using System;
using System.Windows;
using LightInject;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Presenters;
using System.ComponentModel;

namespace Ixremex.UI.Wpf.Views;

public partial class Eula : Window
{
    public Eula() { }

    public Eula(IServiceContainer services, Action closeWindow)
    {
        InitializeComponent();
        SplashScreenPresenter splashScreenPresenter = services.GetInstance<SplashScreenPresenter>();
        DataContext = new EulaViewModel(closeWindow, splashScreenPresenter);
    }

    private void Eula_OnClosing(object sender, CancelEventArgs e)
    {
        if (DataContext is EulaViewModel vm)
        {
            vm.ShutdownApp();
        }
    }
}
