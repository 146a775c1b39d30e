using System.Windows;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Its DataContext is set by SplashScreenPresenter.
/// </summary>
public partial class SplashScreen : Window
{
    public SplashScreen() { InitializeComponent(); }
}
