/*
 * Holds display values and an adopt command for a camera card. InterfaceType, Model, Vendor and
 * SerialNumber read "Unknow" when null or empty, while ConnectId and Name are stored exactly as
 * given.
 */
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels.Controls.CameraManager
{
    public class UnadoptedCameraCardViewModel
    {
        public UnadoptedCameraCardViewModel(string connectId, string name, string interfaceType, string model, string vendor, string serialNumber, AsyncCommand adoptDevice)
        {
            ConnectId = connectId;
            Name = name;
            AdoptDevice = adoptDevice;
            InterfaceType = string.IsNullOrEmpty(interfaceType) ? "Unknow" : interfaceType;
            Model = string.IsNullOrEmpty(model) ? "Unknow" : model;
            Vendor = string.IsNullOrEmpty(vendor) ? "Unknow" : vendor;
            SerialNumber = string.IsNullOrEmpty(serialNumber) ? "Unknow" : serialNumber;
        }
        public string ConnectId { get; }
        public string Name { get; }
        public string InterfaceType { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }
        public AsyncCommand AdoptDevice { get; }
    }
}
