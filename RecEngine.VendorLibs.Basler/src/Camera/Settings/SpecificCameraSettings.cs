/*
 * Carries a pixel type string that is set once by the public constructor. The private constructor
 * leaves it null.
 */
using Newtonsoft.Json;

namespace RecEngine.VendorLibs.Basler.Camera.Settings
{
    public class SpecificCameraSettings
    {
        public string PixelType { get; }
        private SpecificCameraSettings() { }

        public SpecificCameraSettings(string pixelType)
        {
            PixelType = pixelType;
        }
    }
}
