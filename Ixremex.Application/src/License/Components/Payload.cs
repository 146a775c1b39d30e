/*
 * Immutable signed body of a license: LicenseManager serializes it to compact JSON and checks the
 * signature over those bytes, so every serialized property, with its name and order, takes part in
 * verification. IssuedAt and ExpiresAt are compared with DateTime.UtcNow.Ticks, and AdditionalData
 * carries product-specific fields such as IxremexLicenseData.
 */
using System;

namespace Ixremex.Application.License.Components
{
    public class Payload<T> where T : class // e.g.: IxremexLicenseData for IXREMEX ...
    {
        public Guid LicenseId { get; }

        public string LicenseNumber { get; }

        public string ProductName { get; }

        public string Issuer { get; }

        /// <summary>
        /// True for any non-blank Distributor. As a public getter it is also written into the
        /// serialized JSON that the signature covers.
        /// </summary>
        public bool IsDistributorLicense => !string.IsNullOrWhiteSpace(Distributor);

        public string Distributor { get; }

        public string EndUser { get; }
        
        public long IssuedAt { get; }

        public long ExpiresAt { get; }

        public HardwareBinding HardwareBinding { get; }

        public AllowedCountry[] AllowedCountries { get; }

        public T AdditionalData { get; }

        private Payload()
        {
        }

        public Payload(Guid licenseId, string licenseNumber, string productName, string issuer, string distributor, string endUser, long issuedAt, long expiresAt, HardwareBinding hardwareBinding, AllowedCountry[] allowedCountries, T additionalData)
        {
            LicenseId = licenseId;
            LicenseNumber = licenseNumber;
            ProductName = productName;
            Issuer = issuer;
            Distributor = distributor;
            EndUser = endUser;
            IssuedAt = issuedAt;
            ExpiresAt = expiresAt;
            HardwareBinding = hardwareBinding;
            AllowedCountries = allowedCountries;
            AdditionalData = additionalData;
        }
    }
}
