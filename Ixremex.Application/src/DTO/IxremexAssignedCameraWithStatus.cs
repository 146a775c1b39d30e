/*
 * Immutable snapshot that pairs an assigned camera with its live state: a connected flag, a text
 * connection status, and the frame rate, frame width, frame height and pixel type properties read
 * from the RecEngine camera settings.
 */
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using Ixremex.Application.Stores.Cameras;

namespace Ixremex.Application.DTO
{
    public class IxremexAssignedCameraWithStatus
    {
        public bool IsConnected { get; }
        public FpsProperty CurrentFps { get; }
        public FrameWidthProperty CurrentFrameWidth { get; }
        public FrameHeightProperty CurrentFrameHeight { get; }
        public PixelTypeProperty CurrentPixelType { get; }

        public IxremexAssignedCamera Camera { get; }
        public string ConnectionStatus { get; }

        /// <summary>
        /// Copies each argument into its property without any checks, so null property values pass
        /// through unchanged.
        /// </summary>
        public IxremexAssignedCameraWithStatus(bool isConnected, FpsProperty currentFps, FrameWidthProperty currentFrameWidth, FrameHeightProperty currentFrameHeight, PixelTypeProperty currentPixelType, IxremexAssignedCamera camera, string connectionStatus)
        {
            IsConnected = isConnected;
            CurrentFps = currentFps;
            CurrentFrameWidth = currentFrameWidth;
            CurrentFrameHeight = currentFrameHeight;
            CurrentPixelType = currentPixelType;
            Camera = camera;
            ConnectionStatus = connectionStatus;
        }
    }
}
