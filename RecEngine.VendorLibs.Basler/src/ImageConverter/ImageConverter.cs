/*
 * Converts raw sensor frames to packed BGR bytes or frozen WPF Bgr24 bitmaps, and reorders pixel
 * rows. Demosaicing is delegated to BaslerImageConverter.DemosaicFrame on the thread pool, and its
 * three-bytes-per-pixel result becomes the bitmap's pixels. HorizontalFlip copies rows bottom to
 * top into a new or supplied buffer.
 */
using Basler.Pylon;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace RecEngine.VendorLibs.Basler.ImageConverter;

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
        // Demosaicing runs on a thread-pool thread while the caller awaits.
        byte[] output = await Task.Run(() =>
        BaslerImageConverter.DemosaicFrame(frame, width, height, imageOrientation, pixelType));

        // The row stride is width * 3, for example 3840 bytes for a width of 1280, matching the
        // size of the demosaiced buffer.
        BitmapSource img = BitmapSource.Create(
                width,
                height,
                dpiX,
                dpiY,
                PixelFormats.Bgr24,
                null,
                output,
                width * 3);

        // The frozen bitmap can be read from any thread.
        img.Freeze();

        return img;
    }
    public static BitmapSource ConvertToBitmapSource(
        byte[] frame,
        int width,
        int height,
        int dpiX = 96,
        int dpiY = 96)
    {

        // The input must already be BGR, at least width * height * 3 bytes.
        BitmapSource img = BitmapSource.Create(
                width,
                height,
                dpiX,
                dpiY,
                PixelFormats.Bgr24,
                null,
                frame,
                width * 3);

        img.Freeze();

        return img;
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
        // Pixel size is data.Length / (width * height); for example, 1280 x 720 x 3 = 2764800
        // bytes gives 3.
        int pixelSize = data.Length / (width * height);
        // A supplied buffer is filled and returned in place of a new array.
        byte[] output = buffer ?? new byte[data.Length];

        GC.AddMemoryPressure(buffer?.Length ?? data.Length);

        int stride = width * pixelSize;

        fixed (byte* dataPtr = data, outputPtr = output)
        {
            byte* src = dataPtr;
            byte* dst = outputPtr;

            // Source rows run from the last to the first while dst only advances. The output
            // therefore reverses the row order, for example row 719 first when height is 720, and
            // keeps the pixels within each row in order.
            for (int y = height - 1; y >= 0; y--)
            {
                int srcRowStart = y * stride;

                for (int x = 0; x < width; x++)
                {
                    int srcOffset = srcRowStart + (x * pixelSize);

                    for (int i = 0; i < pixelSize; i++)
                    {
                        *dst++ = *(src + srcOffset + i);
                    }
                }
            }
        }
        GC.RemoveMemoryPressure(buffer?.Length ?? data.Length);
        return output;
    }
}
