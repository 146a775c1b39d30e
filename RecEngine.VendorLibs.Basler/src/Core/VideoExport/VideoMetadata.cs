/*
 * Describes a raw frame file and stores that description as UTF-8 JSON in a sidecar file beside
 * it. The sidecar path is found by changing the extension to .svvfm. Save serializes the public
 * properties with Json.NET, and Read deserializes them from the same path.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace RecEngine.VendorLibs.Basler.Core.VideoExport;

public class VideoMetadata
{
    public string FileName { get; }
    public int Fps { get; }
    public int Width { get; }
    public int Height { get; }
    public int Orientation { get; }
    public int PixelType { get; }
    public long FramesInBuffer { get; }
    public ushort FrameRotationDegrees { get; set; }

    private VideoMetadata() { }
    public VideoMetadata(string fileName, int fps, int width, int height, int orientation, int pixelType, long framesInBuffer, ushort? frameRotationDegrees)
    {
        FileName = fileName;
        Fps = fps;
        Width = width;
        Height = height;
        Orientation = orientation;
        PixelType = pixelType;
        FramesInBuffer = framesInBuffer;
        // A null rotation becomes 0.
        FrameRotationDegrees = frameRotationDegrees ?? default;
    }

    public static VideoMetadata Read(string svvfPath)
    {
        // Only the extension changes, e.g. "a.svvf" becomes "a.svvfm", whatever the folder names.
        var svvfmPath = Path.ChangeExtension(svvfPath, ".svvfm");
        var bytes = File.ReadAllBytes(svvfmPath);
        var metadata = JsonConvert.DeserializeObject<VideoMetadata>(Encoding.UTF8.GetString(bytes))!;

        return metadata;
    }

    public static void Save(string svvfPath, VideoMetadata metadata)
    {
        // Uses the same extension change as Read, so both methods address the same sidecar; an
        // existing sidecar is overwritten.
        var svvfmPath = Path.ChangeExtension(svvfPath, ".svvfm");
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(metadata));

        File.WriteAllBytes(svvfmPath, bytes);
    }
}
