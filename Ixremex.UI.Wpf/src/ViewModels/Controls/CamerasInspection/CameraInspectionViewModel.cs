/*
 * Maps raw camera fields to read-only display values in the same way as the adopted camera card,
 * but without commands. Status becomes a "(Plugged)" or "(Unplugged)" label with a matching green
 * or red brush. The challenge flag becomes Visible or Hidden. Empty descriptive fields read
 * "Unknow".
 */
using Ixremex.Application;
using Ixremex.UI.Wpf.ViewModels.Shared;
using System.Windows;
using System.Windows.Media;

namespace Ixremex.UI.Wpf.ViewModels.Controls.CamerasInspection
{
    public class CameraInspectionViewModel
    {
        /// <summary>
        /// This constructor can only be called from inside the class, so every outside instance
        /// goes through the full constructor.
        /// </summary>
        private CameraInspectionViewModel() { }
        public CameraInspectionViewModel(string connectId, AdoptedCameraStatus status, string ixremexLabel, bool useInChallenge, string name, string interfaceType, string model, string vendor, string serialNumber, CameraSettingsInspectionViewModel cameraSettingsInspection, CameraRoleItemViewModel cameraRole)
        {
            ConnectId = connectId;
            // Any status other than Plugged counts as unplugged, for both the label and the red
            // brush.
            Status = status == AdoptedCameraStatus.Plugged ? "(Plugged)" : "(Unplugged)";
            StatusColor = status == AdoptedCameraStatus.Plugged ? new SolidColorBrush(Color.FromRgb(35, 195, 47)) : new SolidColorBrush(Color.FromRgb(195, 35, 40));
            IxremexLabel = ixremexLabel;
            CameraRole = cameraRole;
            // Hidden keeps the element's layout space, so cards line up whether or not the marker
            // is shown.
            UseInChallenge = useInChallenge ? Visibility.Visible : Visibility.Hidden;
            Name = name;
            // Null and empty values both become "Unknow". Name and IxremexLabel are kept as given,
            // even when null.
            InterfaceType = string.IsNullOrEmpty(interfaceType) ? "Unknow" : interfaceType;
            Model = string.IsNullOrEmpty(model) ? "Unknow" : model;
            Vendor = string.IsNullOrEmpty(vendor) ? "Unknow" : vendor;
            SerialNumber = string.IsNullOrEmpty(serialNumber) ? "Unknow" : serialNumber;
            CameraSettingsInspection = cameraSettingsInspection;
            CameraRole = cameraRole;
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
    }
}
