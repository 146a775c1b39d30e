// Small replacement for SharpAvi, written for this repository: the bit depths of a video stream.
namespace SharpAvi
{
    public enum BitsPerPixel
    {
        Bpp24 = 24
    }
}
