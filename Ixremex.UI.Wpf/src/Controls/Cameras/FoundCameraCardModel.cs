/*
 * Holds display data for a camera that has been found, along with a command that opens an assign
 * dialog. It also holds an optional error message, and that message decides whether the assign
 * button appears. The constructor sets every value once, and nothing changes afterwards.
 */
using System.Windows;
using System.Windows.Input;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.Controls.Cameras
{
    public class FoundCameraCardModel
    {
        public string Name { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string Manufacturer { get; }
        public string SerialNumber { get; }
        public string InterfaceType { get; }

        public ICommand OpenAssignCameraToIxremexDialog { get; }
        public string ErrorMessage { get; }

        public Visibility AssignCameraButtonVisibility { get; }

        public FoundCameraCardModel(
            string name,
            string model,
            string vendor,
            string manufacturer,
            string serialNumber,
            string interfaceType,
            ICommand openAssignCameraToIxremexDialog,
            string errorMessage = ""
            )
        {
            Name = name;
            Model = model;
            Vendor = vendor;
            Manufacturer = manufacturer;
            SerialNumber = serialNumber;
            InterfaceType = interfaceType;
            OpenAssignCameraToIxremexDialog = openAssignCameraToIxremexDialog;
            ErrorMessage = errorMessage;

            // The assign button shows only when errorMessage is exactly empty, which is the
            // default. Any text hides it, and so does null, because null does not equal "". For
            // example, passing "Timeout" collapses the button.
            if (errorMessage == "")
            {
                AssignCameraButtonVisibility = Visibility.Visible;
            }
            else
            {
                AssignCameraButtonVisibility = Visibility.Collapsed;
            }
        }
    }
}
