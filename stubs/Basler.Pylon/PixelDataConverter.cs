// Stand-in for the pylon SDK (Basler.Pylon): pixel format conversion. Demosaics an 8-bit Bayer
// frame (bilinear) into packed RGB or BGR, three bytes a pixel, top-down and unpadded.
using System;

namespace Basler.Pylon
{
    public class PixelDataConverter
    {
        public PixelType OutputPixelFormat { get; set; } = PixelType.RGB8packed;

        /// <summary>
        /// paddingX is the number of extra bytes at the end of each source row; a BottomUp source
        /// is turned top-down.
        /// </summary>
        public void Convert(byte[] destination, byte[] source, PixelType sourcePixelType, int width, int height, int paddingX, ImageOrientation orientation)
        {
            if (OutputPixelFormat != PixelType.RGB8packed && OutputPixelFormat != PixelType.BGR8packed)
                throw new NotSupportedException("Only RGB8packed and BGR8packed output are supported.");
            var bgr = OutputPixelFormat == PixelType.BGR8packed;

            // Colour (0 = R, 1 = G, 2 = B) of the 2 x 2 cells: (0,0), (1,0), (0,1), (1,1).
            int[] cells = sourcePixelType switch
            {
                PixelType.BayerRG8 => new[] { 0, 1, 1, 2 },
                PixelType.BayerGR8 => new[] { 1, 0, 2, 1 },
                PixelType.BayerGB8 => new[] { 1, 2, 0, 1 },
                PixelType.BayerBG8 => new[] { 2, 1, 1, 0 },
                _ => throw new NotSupportedException($"Conversion from {sourcePixelType} is not supported.")
            };

            var stride = width + paddingX;
            Span<int> sum = stackalloc int[3];
            Span<int> count = stackalloc int[3];

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    sum.Clear();
                    count.Clear();
                    // Each colour is the mean of the 3 x 3 neighbours of that colour, or the pixel itself.
                    for (var ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, height - 1); ny++)
                    {
                        var row = (orientation == ImageOrientation.BottomUp ? height - 1 - ny : ny) * stride;
                        for (var nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, width - 1); nx++)
                        {
                            var colour = cells[(ny & 1) * 2 + (nx & 1)];
                            sum[colour] += source[row + nx];
                            count[colour]++;
                        }
                    }

                    var own = cells[(y & 1) * 2 + (x & 1)];
                    var target = (y * width + x) * 3;
                    for (var c = 0; c < 3; c++)
                    {
                        destination[target + (bgr ? 2 - c : c)] = c == own
                            ? source[(orientation == ImageOrientation.BottomUp ? height - 1 - y : y) * stride + x]
                            : (byte)(count[c] == 0 ? 0 : sum[c] / count[c]);
                    }
                }
            }
        }
    }
}
