/*
 * Holds where one stored frame sits and how its image is laid out, as an immutable value, with a
 * Blank instance that marks the absence of a frame. Because every property is get-only, a value
 * cannot change after it is built.
 */
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.VendorLibs.Basler.Core.FrameStore;

public struct FpsMetadata
{
    /// <summary>
    /// ImageOrientation and PixelType are raw ints; the converters in this document cast such ints
    /// to pylon enum values.
    /// </summary>
    public FpsMetadata(long offset, ReTimestamp timestamp, string cameraId, string frameId, int width, int height, int imageOrientation, int pixelType, bool isBlank = false)
    {
        Offset = offset;
        Timestamp = timestamp;
        CameraId = cameraId;
        FrameId = frameId;
        Width = width;
        Height = height;
        ImageOrientation = imageOrientation;
        PixelType = pixelType;
        IsBlank = isBlank;
    }

    /// <summary>
    /// Blank sets IsBlank to true, with offset long.MinValue, empty camera and frame ids, and zero
    /// sizes and types.
    /// </summary>
    public static FpsMetadata Blank => new FpsMetadata(
        offset: long.MinValue,
        timestamp: ReTimestamp.Blank,
        frameId: string.Empty,
        cameraId: string.Empty,
        width: 0,
        height: 0,
        imageOrientation: 0,
        pixelType: 0,
        isBlank: true);

    public long Offset { get; }
    public ReTimestamp Timestamp { get; }
    public bool IsBlank { get; }
    public string CameraId { get; }
    public string FrameId { get; }
    public int Width { get; }
    public int Height { get; }
    public int ImageOrientation { get; }
    public int PixelType { get; }
}
