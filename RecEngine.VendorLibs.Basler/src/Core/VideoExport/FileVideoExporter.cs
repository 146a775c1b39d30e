/*
 * Copies an ordered list of frames out of the disk loop buffer into one contiguous .svvf file, and
 * writes the .svvfm JSON sidecar before the frames. Frame i lands at byte i * width * height,
 * which is the layout AviExporter reads back block by block using the saved metadata.
 */
using RecEngine.VendorLibs.Basler.Core.FrameStore;

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using RecEngine.VendorLibs.Basler.Core.FrameStore.LoopDiskBufferFrameStore;
namespace RecEngine.VendorLibs.Basler.Core.VideoExport;

internal sealed class FileVideoExporter
{
    readonly string _tempBufferId = Guid.NewGuid().ToString();

    public async Task Export(ReadOnlyCollection<(long offset, int orientation, int pixelType)> orderedOffsetsToExport,
        DiskLoopBuffer frameStore,
        int fps,
        int frameWidth,
        int frameHeight,
        ushort imageRotationDegrees,
        Action<double, bool> updateProgress,
        string path)
    {
        long blockSize = frameWidth * frameHeight;
        long capacity = orderedOffsetsToExport.Count * blockSize;

        var svvfPath = path + ".svvf";

        // Orientation and pixel type come from the first entry only and are recorded for every
        // frame; an empty list throws here.
        var orientation = orderedOffsetsToExport.First().orientation;
        var pixelType = orderedOffsetsToExport.First().pixelType;

        VideoMetadata.Save(svvfPath, new VideoMetadata(
            fileName: Path.GetFileName(svvfPath),
            fps: fps,
            width: frameWidth,
            height: frameHeight,
            orientation: orientation,
            pixelType: pixelType,
            framesInBuffer: orderedOffsetsToExport.Count,
            frameRotationDegrees: imageRotationDegrees
            ));

        using FileStream fs = new FileStream(svvfPath, FileMode.OpenOrCreate, FileAccess.Write);
        // The file is sized up front to hold all blocks; for example, 100 frames of 2073600 bytes
        // give 207360000. SetLength also trims an existing longer file.
        fs.SetLength(capacity);

        for (int i = 0; i < orderedOffsetsToExport.Count; i++)
        {
            var block = await frameStore.GetBlock(orderedOffsetsToExport[i].offset);

            // Block i starts at i * blockSize, matching the order of the list.
            fs.Seek(i * blockSize, SeekOrigin.Begin);
            fs.Write(block, 0, Convert.ToInt32(blockSize));
        }

        fs.Close();
        fs.Dispose();
    }
}
