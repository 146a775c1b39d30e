/*
 * Converts between BitmapImage objects and encoded image bytes. Serializing picks an encoder from
 * the file extension and writes one frame to memory. Deserializing decodes bytes into a fully
 * loaded, frozen bitmap. Null, empty or unsupported input yields null rather than an exception.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Ixremex.UI.Wpf.Services.Images
{
    internal static class ImageSerializer
    {
        public static byte[] SerializeBitmapImage(BitmapImage bitmapImage, string extension)
        {
            if (bitmapImage is null)
            {
                return null;
            }

            byte[] imageBytes;
            BitmapEncoder encoder;

            // Matching is exact and case-sensitive and includes the dot, so ".JPG" or "jpg" return
            // null just like any other unsupported extension.
            if (extension == ".jpg" || extension == ".jpeg")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (extension == ".png")
            {
                encoder = new PngBitmapEncoder();
            }
            else if (extension == ".bmp")
            {
                encoder = new BmpBitmapEncoder();
            }
            else
            {
                return null;
            }

            using (var memoryStream = new MemoryStream())
            {
                // Only a single frame is encoded, built from the whole source image.
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(memoryStream);
                imageBytes = memoryStream.ToArray();
            }
            return imageBytes;
        }

        public static BitmapImage DeserializeBitmapImage(byte[] imageBytes)
        {
            if (imageBytes is null || imageBytes.Length == 0)
            {
                return null;
            }

            var bitmap = new BitmapImage();

            using (var memoryStream = new MemoryStream(imageBytes))
            {
                bitmap.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the bitmap stays usable after
                // the using block disposes the stream.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memoryStream;
                bitmap.EndInit();
                // Freezing makes the bitmap read-only, which lets it be handed to other threads.
                bitmap.Freeze();
            }
            return bitmap;
        }
    }
}
