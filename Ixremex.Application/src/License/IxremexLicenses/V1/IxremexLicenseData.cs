/*
 * Product-specific payload data holding the allowed camera count, an unsigned 16-bit value from 0
 * to 65535.
 */
namespace Ixremex.Application.License.IxremexLicenses.V1
{
    public class IxremexLicenseData
    {
        public ushort AllowedCameraCount { get; }

        private IxremexLicenseData()
        {
        }

        public IxremexLicenseData(ushort allowedCameraCount)
        {
            AllowedCameraCount = allowedCameraCount;
        }
    }
}
