/*
 * Checks an RSA signature over raw bytes: the Base64 signature is decoded, the public key is
 * imported from a CSP blob, and VerifyData checks it against a SHA-256 hash of the data, returning
 * false on mismatch.
 */
using System.Security.Cryptography;
using System;

namespace Ixremex.Application.License
{
    public static class IxremexCryptor
    {
        public static bool Verify(byte[] metadataAsBytes, byte[] publicKey, string signature)
        {
            var signatureBytes = Convert.FromBase64String(signature);

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(publicKey);

                var isValid = rsa.VerifyData(metadataAsBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes);
                return isValid;
            }
        }
    }
}
