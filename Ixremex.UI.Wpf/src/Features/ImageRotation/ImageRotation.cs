/*
 * Defines the fixed set of image rotation choices, each pairing a degree value with a display
 * label.
 */
namespace Ixremex.UI.Wpf.Features.ImageRotation
{
    public class ImageRotationOption
    {
        public ushort RotationDegrees { get; }
        public string Name { get; }

        public ImageRotationOption(ushort rotationDegrees, string name)
        {
            RotationDegrees = rotationDegrees;
            Name = name;
        }
    }

    public static class ImageRotation
    {
        /// <summary>
        /// A single static array of four options, in 0, 90, 180, 270 order, so every caller reads
        /// the same array instance.
        /// </summary>
        public static ImageRotationOption[] GetImageRotationOptions =
            new[] {  new ImageRotationOption(0, "Default (0)"),
                     new ImageRotationOption(90, "90 degrees"),
                     new ImageRotationOption(180, "180 degrees"),
                     new ImageRotationOption(270, "270 degrees")};
    }
}
