/*
 * Holds a license as stored on disk: the signed payload plus its Base64 signature. AsBytes
 * serializes the whole object to compact JSON, passes it through
 * BinaryStringHelper.ConvertStringToBinary and encodes the result as UTF-8. FromBytes runs the
 * matching steps in reverse order.
 */
using System.Text;
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using Ixremex.Application.License.Components;

namespace Ixremex.Application.License.IxremexLicenses.V1
{
    public class IxremexLicense
    {
        public Payload<IxremexLicenseData> Payload { get; }

        public string Signature { get; }
        private IxremexLicense()
        {
            
        }

        public IxremexLicense(Payload<IxremexLicenseData> payload, string signature)
        {
            Payload = payload;
            Signature = signature;
        }

        /// <summary>
        /// Returns false with a null license when decoding or deserialization throws. It does not
        /// check the signature; LicenseManager does that afterwards.
        /// </summary>
        public static bool FromBytes(byte[] ixremexLicenseBin, out IxremexLicense license)
        {
            try
            {
                var bytesBinaryEncoded = Encoding.UTF8.GetString(ixremexLicenseBin);
                var decodedJson = BinaryStringHelper.ConvertBinaryToString(bytesBinaryEncoded);

                license = JsonConvert.DeserializeObject<IxremexLicense>(decodedJson);

                return true;
            }
            catch (Exception e)
            {
                license = null;
                return false;
            }
        }

        public byte[] AsBytes()
        {
            var json = JsonConvert.SerializeObject(this, Formatting.None);
            var encodedBinaryJsonAssString = BinaryStringHelper.ConvertStringToBinary(json);
            var bytesWithEncodedJson = Encoding.UTF8.GetBytes(encodedBinaryJsonAssString);
            return bytesWithEncodedJson;
        }
    }
}
