/*
 * Window code-behind that only loads its XAML and sets no view model.
 */
using System.Windows;

namespace Ixremex.UI.Wpf.Views;

public partial class CameraConfiguration
{
    public CameraConfiguration()
    {
        InitializeComponent();
    }
}
