/*
 * Holds the values shown on one assigned camera's card, copied from the constructor and never
 * changed afterwards, and two commands for managing it. Each command captures the camera, the
 * service container and the reload callback and hands all three to a newly built view model
 * whenever it runs.
 */
using System;
using System.Windows.Input;
using LightInject;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Controls.Cameras
{
    /// <summary>
    /// Card for a camera assigned to Ixremex. Both commands open their window modally; the window's
    /// view model gets the camera, the services and the list reload callback.
    /// </summary>
    public class LicensedCameraCardModel
    {
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }
        public string InterfaceType { get; }
        public string Manufacturer { get; }
        public string UserDefinedName { get; }
        public string PresetName { get; }
        public bool UseInChallenge { get; }

        public ICommand OpenManageCamera { get; }
        public ICommand OpenManageDetails { get; }

        /// <summary>
        /// Every display value is stored as given, with no null checks, and useInChallenge is only
        /// copied; nothing here acts on it.
        /// </summary>
        public LicensedCameraCardModel(
            string model,
            string vendor,
            string serialNumber,
            string interfaceType,
            string manufacturer,
            string userDefinedName,
            string presetName,
            bool useInChallenge,
            Action reloadCameras,
            IxremexAssignedCamera camera,
            IServiceContainer services)
        {
            Model = model;
            Vendor = vendor;
            SerialNumber = serialNumber;
            InterfaceType = interfaceType;
            Manufacturer = manufacturer;
            UserDefinedName = userDefinedName;
            PresetName = presetName;
            UseInChallenge = useInChallenge;

            // A fresh view model and window are built on each run, so no state carries over from
            // an earlier dialog; the command parameter is ignored.
            OpenManageCamera = new RelayCommand(_ =>
                new ManageCamera(new ManageCameraViewModel(services, camera, reloadCameras)).ShowDialog());
            OpenManageDetails = new RelayCommand(_ =>
                new ManageDetails(new ManageDetailsViewModel(services, camera, reloadCameras)).ShowDialog());
        }
    }
}
