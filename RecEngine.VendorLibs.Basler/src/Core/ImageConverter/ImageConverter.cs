/*
 * Turns raw sensor frames into packed 24-bit BGR bytes and into WPF bitmaps, and reverses the row
 * order of pixel buffers. The async methods run BaslerImageConverter.DemosaicFrame on a
 * thread-pool thread. The bitmap path then wraps that three-bytes-per-pixel output in a frozen
 * Bgr24 BitmapSource. The synchronous overload wraps a buffer that is already BGR.
 */
using RecEngine.VendorLibs.Basler.ImageConverter;
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RecEngine.VendorLibs.Basler.Core.ImageConverter;

public static class ImageConverter
{
    public static async Task<BitmapSource> ConvertToBitmapSource(
        byte[] frame,
        int width,
        int height,
        int imageOrientation,
        int pixelType,
        string vendor,
        int dpiX = 96,
        int dpiY = 96)
    {
        // Demosaicing runs on a thread-pool thread, so the awaiting caller's thread is not blocked
        // during the conversion.
        byte[] demosaiced = await Task.Run(() =>
            BaslerImageConverter.DemosaicFrame(frame, width, height, imageOrientation, pixelType));

        // Stride is width * 3 because Bgr24 has three bytes per pixel; for example, 640 pixels
        // give a 1920-byte row. The demosaiced buffer is exactly width * height * 3 bytes.
        BitmapSource bitmap = BitmapSource.Create(
                width,
                height,
                dpiX,
                dpiY,
                PixelFormats.Bgr24,
                null,
                demosaiced,
                width * 3);

        // Freezing makes the bitmap read-only, so threads other than the creating one, such as the
        // UI thread, can use it.
        bitmap.Freeze();

        return bitmap;
    }

    public static BitmapSource ConvertToBitmapSource(
        byte[] frame,
        int width,
        int height,
        int dpiX = 96,
        int dpiY = 96)
    {
        // The frame must already be BGR and at least width * height * 3 bytes.
        BitmapSource bitmap = BitmapSource.Create(
                width,
                height,
                dpiX,
                dpiY,
                PixelFormats.Bgr24,
                null,
                frame,
                width * 3);

        bitmap.Freeze();

        return bitmap;
    }

    public static async Task<byte[]> ConvertToBytes(
        byte[] frame,
        int width,
        int height,
        int imageOrientation,
        int pixelType)
    {
        return await Task.Run(() =>
            BaslerImageConverter.DemosaicFrame(frame, width, height, imageOrientation, pixelType));
    }

    public static unsafe byte[] HorizontalFlip(byte[] data, int width, int height, byte[]? buffer = null)
    {
        // Bytes per pixel come from the length; for example, 1920 x 1080 x 3 = 6220800 bytes gives
        // 3.
        int bytesPerPixel = data.Length / (width * height);
        // A caller-supplied buffer receives the output and is the one returned.
        byte[] result = buffer ?? new byte[data.Length];

        GC.AddMemoryPressure(buffer?.Length ?? data.Length);

        int rowLength = width * bytesPerPixel;

        fixed (byte* sourceBase = data, targetBase = result)
        {
            byte* source = sourceBase;
            byte* target = targetBase;

            // Rows are read from the bottom up while the target pointer only moves forward. The
            // output therefore holds the rows in reverse order with each row's pixels unchanged;
            // for example, with height 3, source row 2 becomes output row 0.
            for (int row = height - 1; row >= 0; row--)
            {
                int rowStart = row * rowLength;

                for (int column = 0; column < width; column++)
                {
                    int pixelStart = rowStart + (column * bytesPerPixel);

                    for (int b = 0; b < bytesPerPixel; b++)
                    {
                        *target++ = *(source + pixelStart + b);
                    }
                }
            }
        }
        GC.RemoveMemoryPressure(buffer?.Length ?? data.Length);
        return result;
    }
}
