/*
 * Converts text into a string of '0' and '1' characters and back, with eight characters for each
 * UTF-8 byte.
 */
using System;
using System.Linq;
using System.Text;

namespace Ixremex.Application.Helpers
{
    public static class BinaryStringHelper
    {
        public static string ConvertStringToBinary(string input)

        {
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            // Each byte becomes its base-2 digits, most significant first, padded to eight. For
            // example, 'A' is byte 65 and becomes 01000001.
            return string.Join("", bytes.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        }

        public static string ConvertBinaryToString(string binaryString)
        {
            // A length that is not a multiple of eight cannot be split into whole bytes. An empty
            // string passes this check and gives an empty result.
            if (binaryString.Length % 8 != 0)
            {
                throw new ArgumentException("Invalid binary string length.");
            }

            byte[] bytes = Enumerable.Range(0, binaryString.Length / 8)
                                     .Select(i => Convert.ToByte(binaryString.Substring(i * 8, 8), 2))
                                     .ToArray();

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
