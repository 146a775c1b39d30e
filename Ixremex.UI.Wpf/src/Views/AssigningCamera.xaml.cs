/*
 * Binds the window to an injected view model and hands it Close, so the view model can close the
 * window.
 */
using Ixremex.UI.Wpf.ViewModels;
using System.Windows;

namespace Ixremex.UI.Wpf.Views
{
    public partial class AssigningCamera
    {
        public AssigningCamera(AssigningCameraViewModel vm)
        {
            InitializeComponent();
            vm.SetWindowCloseAction(Close);
            DataContext = vm;
        }
    }
}
