using Basler.Pylon;

namespace RecEngine.VendorLibs.Basler.ImageConverter;
public static class BaslerImageConverter
{
    /// <summary>
    /// Converts a raw sensor frame to packed BGR, three bytes per pixel; pixelType and
    /// imageOrientation must be valid pylon enum values.
    /// </summary>
    public static byte[] DemosaicFrame(byte[] frame, int width, int height, int imageOrientation, int pixelType)
    {

        byte[] deBayeredBuffer = new byte[width * height * 3];

        PixelDataConverter converter = new PixelDataConverter();

        converter.OutputPixelFormat = PixelType.BGR8packed;

        converter.Convert(
                deBayeredBuffer,
                frame,
                (PixelType)pixelType,
                width,
                height,
                0,
                (ImageOrientation)imageOrientation);

        return deBayeredBuffer;
    }
}
