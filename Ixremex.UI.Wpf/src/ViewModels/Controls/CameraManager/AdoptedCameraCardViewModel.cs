/*
 * Turns raw camera fields into read-only display values for a card. Status becomes a text label
 * with a green or red brush. The challenge flag becomes Visible or Hidden. Empty descriptive
 * fields fall back to the "Unknow" placeholder. Commands and nested view models are stored as
 * passed in.
 */
using Ixremex.Application;
using Ixremex.UI.Wpf.ViewModels.Shared;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels.Controls.CameraManager
{
    public class AdoptedCameraCardViewModel
    {
        public AdoptedCameraCardViewModel(
            string connectId,
            AdoptedCameraStatus status,
            string ixremexLabel,
            bool useInChallenge,
            string name,
            string interfaceType,
            string model,
            string vendor,
            string serialNumber,
            CameraSettingsInspectionViewModel cameraSettingsInspection,
            CameraRoleItemViewModel cameraRole,
            ICommand unadoptCamera,
            AsyncCommand configureCamera)
        {
            ConnectId = connectId;
            // Any status other than Plugged shows as "(Unplugged)" in red. Status and StatusColor
            // always agree, because both test the same condition.
            Status = status == AdoptedCameraStatus.Plugged ? "(Plugged)" : "(Unplugged)";
            StatusColor = status == AdoptedCameraStatus.Plugged ? new SolidColorBrush(Color.FromRgb(35, 195, 47)) : new SolidColorBrush(Color.FromRgb(195, 35, 40));
            IxremexLabel = ixremexLabel;
            CameraRole = cameraRole;
            // Hidden rather than Collapsed, so the space for the challenge marker stays reserved
            // when it is not shown.
            UseInChallenge = useInChallenge ? Visibility.Visible : Visibility.Hidden;
            Name = name;
            // Null and empty strings both map to the placeholder. Name gets no such default, so a
            // null name stays null.
            InterfaceType = string.IsNullOrEmpty(interfaceType) ? "Unknow" : interfaceType;
            Model = string.IsNullOrEmpty(model) ? "Unknow" : model;
            Vendor = string.IsNullOrEmpty(vendor) ? "Unknow" : vendor;
            SerialNumber = string.IsNullOrEmpty(serialNumber) ? "Unknow" : serialNumber;
            CameraSettingsInspection = cameraSettingsInspection;
            CameraRole = cameraRole;
            UnadoptCamera = unadoptCamera;
            ConfigureCamera = configureCamera;
        }

        public string ConnectId { get; }
        public string Status { get; }
        public Brush StatusColor { get; }
        public string IxremexLabel { get; }
        public Visibility UseInChallenge { get; }
        public string Name { get; }
        public string InterfaceType { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }
        public CameraSettingsInspectionViewModel CameraSettingsInspection { get; }
        public CameraRoleItemViewModel CameraRole { get; }
        public ICommand UnadoptCamera { get; }
        public AsyncCommand ConfigureCamera { get; }
    }
}
