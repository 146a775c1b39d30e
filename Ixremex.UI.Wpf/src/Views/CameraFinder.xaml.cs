/*
 * Binds the window to an injected view model and passes it the caller's callback for reloading the
 * assigned camera list.
 */
using Ixremex.UI.Wpf.ViewModels;
using System;

namespace Ixremex.UI.Wpf.Views
{
    public partial class CameraFinder
    {
        public CameraFinder(CameraFinderViewModel vm, Action reloadAssignedCameraList)
        {
            InitializeComponent();
            vm.SetReloadAssignedCameraList(reloadAssignedCameraList);
            DataContext = vm;
        }
    }
}
