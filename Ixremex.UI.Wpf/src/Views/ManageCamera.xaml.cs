/*
 * Hosts ManageCameraViewModel and hands it this window's Close method, so the view model can close
 * its own window.
 */
using Ixremex.UI.Wpf.ViewModels;
using System.Windows;

namespace Ixremex.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ManageCamera.xaml
    /// </summary>
    public partial class ManageCamera : Window
    {
        public ManageCamera(ManageCameraViewModel vm)
        {
            InitializeComponent();
            vm.SetWindowCloseAction(Close);
            DataContext = vm;
        }
    }
}
