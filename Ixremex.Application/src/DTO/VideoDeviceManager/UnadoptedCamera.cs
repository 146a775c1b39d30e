/*
 * Immutable identification data for a camera. It carries a display name alongside the connect ID,
 * interface type, model, vendor and serial number, but none of the setting properties that
 * PluggedCamera holds.
 */
namespace Ixremex.Application.DTO.VideoDeviceManager


{
    public class UnadoptedCamera
    {
        public string ConnectId { get; }
        public string Name { get; }
        public string InterfaceType { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }


        /// <summary>
        /// Each argument is stored unchanged.
        /// </summary>
        public UnadoptedCamera(
            string connectId,
            string name,
            string interfaceType,
            string model,
            string vendor,
            string serialNumber)
        {
            ConnectId = connectId;
            Name = name;
            InterfaceType = interfaceType;
            Model = model;
            Vendor = vendor;
            SerialNumber = serialNumber;
        }
    }
}
