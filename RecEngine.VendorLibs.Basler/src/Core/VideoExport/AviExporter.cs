/*
 * Converts a raw frame file and its metadata into an uncompressed 24-bit AVI. Export maps the
 * .svvf file into memory and takes each fixed-size raw frame in turn. It demosaics the frame to a
 * BGR bitmap, rotates it when asked, copies the pixels back to bytes, reverses the row order with
 * HorizontalFlip and writes the frame. Progress is reported after each frame, and the static
 * helpers wrap WPF transforms and pixel copying.
 */
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Core.FrameStore;
using RecEngine.VendorLibs.Basler.Core.ImageConverter;

using SharpAvi;
using SharpAvi.Output;

using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RecEngine.VendorLibs.Basler.Core.VideoExport;

public class AviExporter
{
    public async Task Export(string svvfPath, string outputPath, VideoMetadata metadata, Action<(double percent, bool finalFrame)> updateProgress)
    {
        // A raw frame is width * height bytes, one byte per pixel; for example, 1920 x 1080 gives
        // 2073600, and the file holds FramesInBuffer such blocks back to back.
        long blockSize = metadata.Width * metadata.Height;
        long capacity = metadata.FramesInBuffer * blockSize;
        // This one buffer is refilled for every frame.
        var frameBuffer = new byte[blockSize];

        GC.AddMemoryPressure(blockSize);

        using (var writer = new AviWriter(outputPath))
        {
            // The rate is the recording's Fps capped at 30, e.g. 25 fps stays 25 and 60 fps gives 30.
            writer.FramesPerSecond = metadata.Fps > 30 ? 30 : metadata.Fps;
            // Also writes the AVI 1.0 idx1 index.
            writer.EmitIndex1 = true;

            // For 90 or 270 degrees, width and height swap; for example, 1920 x 1080 rotated 90
            // gives a 1080 x 1920 stream, while 0 or 180 keep the original size.
            var stream = writer.AddVideoStream(metadata.FrameRotationDegrees % 180 == 0 ? metadata.Width : metadata.Height, metadata.FrameRotationDegrees % 180 == 0 ? metadata.Height : metadata.Width, BitsPerPixel.Bpp24);

            // Each export maps under its own fresh Guid name, with a capacity that covers all
            // frames.
            using var memoryMappedBuffer = MemoryMappedFile.CreateFromFile(
                 path: svvfPath,
                 mode: FileMode.Open,
                 mapName: Guid.NewGuid().ToString(),
                 capacity: capacity);

            for (long i = 0; i < metadata.FramesInBuffer; i++)
            {
                // Each frame gets its own view at offset i * blockSize; for example, frame 3 of
                // 2073600-byte blocks starts at 6220800.
                using var accessor = memoryMappedBuffer.CreateViewAccessor(i * blockSize, blockSize);

                accessor.ReadArray(0, frameBuffer, 0, Convert.ToInt32(blockSize));

                var bitmapSource = await Core.ImageConverter.ImageConverter.ConvertToBitmapSource(
                frame: frameBuffer,
                width: metadata.Width,
                height: metadata.Height,
                imageOrientation: metadata.Orientation,
                pixelType: metadata.PixelType,
                vendor: "basler",
                dpiX: 96,
                dpiY: 96);

                // Rotation is applied to the bitmap, and only an angle of 0 skips it.
                if (metadata.FrameRotationDegrees != 0)
                {
                    bitmapSource = RotateBitmapSource(bitmapSource, metadata.FrameRotationDegrees);
                }

                // The pixels come out tightly packed in the rotated dimensions.
                var frame = BitmapSourceToByteArray(bitmapSource);

                // The rotated dimensions are passed so that the row length matches the copied
                // bytes.
                var flippedBytes = ImageConverter.ImageConverter.HorizontalFlip(
                    frame,
                    metadata.FrameRotationDegrees % 180 == 0 ? metadata.Width : metadata.Height,
                    metadata.FrameRotationDegrees % 180 == 0 ? metadata.Height : metadata.Width);

                // true marks every frame as a key frame.
                await stream.WriteFrameAsync(true, flippedBytes, 0, flippedBytes.Length);

                // Progress is the share done before this frame, so the last call reports (N-1)/N *
                // 100 with finalFrame true; for example, index 9 of 10 reports 90.
                updateProgress?.Invoke(((double)i / metadata.FramesInBuffer * 100d, i + 1 == metadata.FramesInBuffer));
            }

            memoryMappedBuffer.Dispose();
        }

        GC.RemoveMemoryPressure(blockSize);
    }

    /// <summary>
    /// Returns a frozen TransformedBitmap. TransformedBitmap accepts only multiples of 90 degrees.
    /// </summary>
    public static BitmapSource RotateBitmapSource(BitmapSource bitmapSource, double angle)
    {
        RotateTransform rotation = new RotateTransform(angle);

        TransformedBitmap transformedBitmap = new TransformedBitmap();
        transformedBitmap.BeginInit();
        transformedBitmap.Source = bitmapSource;
        transformedBitmap.Transform = rotation;
        transformedBitmap.EndInit();

        transformedBitmap.Freeze();

        return transformedBitmap;
    }

    /// <summary>
    /// Mirrors along either axis through a -1 scale; unlike RotateBitmapSource, the result is not
    /// frozen.
    /// </summary>
    public static BitmapSource FlipBitmapSource(BitmapSource bitmapSource, bool flipX, bool flipY)
    {
        ScaleTransform flip = new ScaleTransform(
            flipX ? -1 : 1,
            flipY ? -1 : 1);

        TransformedBitmap transformedBitmap = new TransformedBitmap();
        transformedBitmap.BeginInit();
        transformedBitmap.Source = bitmapSource;
        transformedBitmap.Transform = flip;
        transformedBitmap.EndInit();

        return transformedBitmap;
    }

    public static byte[] BitmapSourceToByteArray(BitmapSource bitmapSource)
    {
        // Stride rounds bits up to whole bytes; for example, 1081 pixels at 24 bits give (25944 +
        // 7) / 8 = 3243. Rows are copied with no padding.
        int stride = (bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel + 7) / 8;
        byte[] pixels = new byte[stride * bitmapSource.PixelHeight];
        bitmapSource.CopyPixels(pixels, stride, 0);
        return pixels;
    }
}
