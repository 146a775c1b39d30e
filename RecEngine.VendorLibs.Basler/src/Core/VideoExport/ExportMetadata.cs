/*
 * Carries the settings of one export request: the camera connect id, a source path, the output
 * path without extension and the rotation in degrees. All of these are fixed when the object is
 * built.
 */
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Core.FrameStore;
using RecEngine.VendorLibs.Basler.Core.ImageConverter;

using System.IO.MemoryMappedFiles;

namespace RecEngine.VendorLibs.Basler.Core.VideoExport;

public class ExportMetadata
{
    public string ConnectId { get; }
    public string Path { get; }
    public string FullFilePathWithoutExtension { get; }
    public ushort RotationDegrees { get; }

    private ExportMetadata() { }
    public ExportMetadata(string path, string fullFilePathWithoutExtension, string connectId, ushort rotationDegrees)
    {
        Path = path;
        FullFilePathWithoutExtension = fullFilePathWithoutExtension;
        ConnectId = connectId;
        RotationDegrees = rotationDegrees;
    }
}
