/*
 * Holds one frame's pixels and metadata as read back from the disk buffer. The constructor
 * registers the pixel array's length as memory pressure and the finalizer removes the same amount,
 * so the hint follows the object's lifetime.
 */
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;
using System;

namespace RecEngine.VendorLibs.Basler.Camera;

public class VideoFrame : IVideoFrame
{
    public string CameraId { get; }
    public string FrameId { get; }
    public byte[] Frame { get; }
    public ReTimestamp Timestamp { get; }
    public bool IsBlank { get; }
    public int Width { get; }
    public int Height { get; }
    public int ImageOrientation { get; }
    public int PixelType { get; }

    private VideoFrame()
    {
    }

    public VideoFrame(string cameraId, string frameId, byte[] frame, ReTimestamp grabbedAt, int width, int height, int imageOrientation, int pixelType, bool isBlank = false)
    {
        CameraId = cameraId;
        FrameId = frameId;
        Timestamp = grabbedAt;
        IsBlank = isBlank;
        Width = width;
        Height = height;
        ImageOrientation = imageOrientation;
        PixelType = pixelType;
        Frame = frame;
        
        // An empty array, as in Blank, registers nothing, matching the same check in the
        // finalizer.
        if (Frame.Length > 0)
        {
            GC.AddMemoryPressure(frame.Length);
        }
    }

    /// <summary>
    /// Builds a new blank instance on each access.
    /// </summary>
    public static VideoFrame Blank => new(string.Empty, string.Empty, Array.Empty<byte>(), ReTimestamp.Blank, 0, 0, 0, 0, true);

    ~VideoFrame()
    {
        if (Frame.Length > 0)
        {
            GC.RemoveMemoryPressure(Frame.Length);
        }
    }
}
