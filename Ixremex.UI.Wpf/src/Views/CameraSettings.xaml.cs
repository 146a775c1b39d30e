/*
 * Shows camera settings bound to a view model that the caller supplies as DataContext.
 */
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

public partial class CameraSettings : Window
{
    private CameraSettings() { }

    public CameraSettings(CameraSettingsViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
