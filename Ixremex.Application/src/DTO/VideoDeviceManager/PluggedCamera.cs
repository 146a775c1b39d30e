/*
 * Immutable description of a camera the device layer currently detects. It holds identifying
 * strings (connect ID, interface type, model, vendor, serial number) and the RecEngine setting
 * properties for frame rate, frame width, frame height, user-assigned device ID and pixel type.
 * ICameraService returns it both for single lookups by serial number and for lists of plugged
 * cameras.
 */
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;

namespace Ixremex.Application.DTO.VideoDeviceManager
{
    public class PluggedCamera
    {
        public string ConnectId { get; }
        public string InterfaceType { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }
        public FpsProperty Fps { get; }
        public FrameWidthProperty FrameWidth { get; }
        public FrameHeightProperty FrameHeight { get; }
        public DeviceUserIdProperty DeviceUserId { get; }
        public PixelTypeProperty PixelType { get; }

        /// <summary>
        /// Assigns every argument directly, with no validation.
        /// </summary>
        public PluggedCamera(
            string connectId, 
            string interfaceType,
            string model,
            string vendor,
            string serialNumber,
            FpsProperty fps,
            FrameWidthProperty frameWidth,
            FrameHeightProperty frameHeight,
            DeviceUserIdProperty deviceUserId,
            PixelTypeProperty pixelType)
        {
            ConnectId = connectId;
            InterfaceType = interfaceType;
            Model = model;
            Vendor = vendor;
            SerialNumber = serialNumber;
            Fps = fps;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            DeviceUserId = deviceUserId;
            PixelType = pixelType;
        }
    }
}
