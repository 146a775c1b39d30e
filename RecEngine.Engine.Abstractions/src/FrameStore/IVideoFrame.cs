/*
 * One captured frame as raw bytes with its width, height, orientation and pixel type codes, the
 * camera it came from and its timestamp.
 */
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.Engine.Abstractions.FrameStore;

public interface IVideoFrame
{
    string CameraId { get; }
    string FrameId { get; }
    ReTimestamp Timestamp { get; }
    byte[] Frame { get; }
    int Width { get; }
    int Height { get; }
    int ImageOrientation { get; }
    int PixelType { get; }
}
