/*
 * Loads, checks and stores one license under the user's ApplicationData folder. LoadNewLicense
 * takes a license file from any path and, when it passes every check and is in date, copies it to
 * the fixed LicensePath, which LoadLicense rereads later. Both run the same chain: file exists,
 * decodes, signature and hardware match, then issue and expiry window. Each returns a
 * LicenseStatus and, for some statuses, the decoded license.
 */
using System;
using System.IO;
using System.Linq;
using Ixremex.Application.Helpers;
using Ixremex.Application.License.Components;
using Ixremex.Application.License.IxremexLicenses.V1;
using Ixremex.Application.Providers;

namespace Ixremex.Application.License
{
    public static class LicenseManager
    {
        private const string LicenseFileName = "svvlc.bin";
        private const string IxremexDataDirectory = "IXREMEX";
        private const string ChallengeDataDirectory = "Challenge";
        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Fixed location of the stored license: ApplicationData, then IXREMEX, Challenge and
        /// svvlc.bin, computed once per process.
        /// </summary>
        private static readonly string LicensePath = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, LicenseFileName);

        /// <summary>
        /// The signature covers this compact Json.NET output, so it must match the signer's bytes
        /// exactly; renaming, reordering or adding payload properties makes existing licenses fail.
        /// </summary>
        private static bool Verify(Payload<IxremexLicenseData> payload, string signature, byte[] publicKey)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.None);
            var jsonAsBytes = System.Text.Encoding.UTF8.GetBytes(json);

            var isValid = IxremexCryptor.Verify(jsonAsBytes, publicKey, signature);

            return isValid;
        }

        /// <summary>
        /// A violating license comes back as null. Only an Active one is written to LicensePath,
        /// replacing any stored license, and an Expired one is returned but not saved.
        /// </summary>
        public static (LicenseStatus Status, IxremexLicense License) LoadNewLicense(string licenseFilePath, byte[] publicKey)
        {
            if (!LicenseExists(licenseFilePath)) return (LicenseStatus.NotFound, null);

            LoadLicenseFromFile(licenseFilePath, out var isValidLicenseFile, out var license);

            if (!isValidLicenseFile) return (LicenseStatus.Invalid, null);

            if (CheckIsLicenseViolated(license, publicKey)) return (LicenseStatus.ViolationDetected, null);

            if (CheckIsLicenseActive(license))
            {
                AddNewLicenseToIxremex(license);
                
                return (LicenseStatus.Active, license);
            }

            return (LicenseStatus.Expired, license);
        }

        /// <summary>
        /// Creates the folder chain first. The clock check runs only after the signature and
        /// hardware checks pass, and both violation results still carry the decoded license.
        /// </summary>
        public static (LicenseStatus Status, IxremexLicense License) LoadLicense(byte[] publicKey)
        {
            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory));

            if (!LicenseExists(LicensePath)) return (LicenseStatus.NotFound, null);

            LoadLicenseFromFile(LicensePath, out var isValidLicenseFile, out var license);

            if (!isValidLicenseFile) return (LicenseStatus.Invalid, null);

            if (CheckIsLicenseViolated(license, publicKey)) return (LicenseStatus.ViolationDetected, license);

            if (SystemClockViolated()) return (LicenseStatus.ViolationDetected, license);

            return CheckIsLicenseActive(license) ? (LicenseStatus.Active, license) : (LicenseStatus.Expired, license);
        }

        /// <summary>
        /// True when any logged launch timestamp is later than the current UTC ticks: logged 100
        /// and 250 with now 200 gives true. An empty log gives false.
        /// </summary>
        private static bool SystemClockViolated()
        {
            long currentTimestamp = DateTime.UtcNow.Ticks;

            var timestamps = LaunchLogger.LaunchLogger.GetAppLaunchTimestamps();

            if (timestamps.Any(ts => ts > currentTimestamp))
            {
                return true;
            }

            return false;
        }

        private static void EnsureFolderStructureExists(string ixremexDataDirectoryPath, string challengeDirectoryPath)
        {
            if (!Directory.Exists(ixremexDataDirectoryPath))
            {
                Directory.CreateDirectory(ixremexDataDirectoryPath);
            }

            if (!Directory.Exists(challengeDirectoryPath))
            {
                Directory.CreateDirectory(challengeDirectoryPath);
            }
        }

        /// <summary>
        /// Both bounds are exclusive: with IssuedAt 100 and ExpiresAt 200, ticks 150 is active,
        /// while exactly 100 or 200 is not.
        /// </summary>
        private static bool CheckIsLicenseActive(IxremexLicense license)
        {
            var dutyDateLicenseActive = DateTime.UtcNow.Ticks < license.Payload.ExpiresAt && DateTime.UtcNow.Ticks > license.Payload.IssuedAt;
            return dutyDateLicenseActive;
        }

        /// <summary>
        /// Any exception, such as invalid Base64, an unreadable key blob or a null HardwareBinding,
        /// counts as a violation.
        /// </summary>
        private static bool CheckIsLicenseViolated(IxremexLicense license, byte[] publicKey)
        {
            try
            {
                var isQualityLicense = Verify(license.Payload, license.Signature, publicKey);
                // Unbound licenses skip the hardware lookups. Bound ones need both values equal
                // under ordinal string comparison.
                var isHardwareMatch = !license.Payload.HardwareBinding.IsHardwareBounded || (license.Payload.HardwareBinding.Cid == HardwareInfoProvider.GetCpuId() && license.Payload.HardwareBinding.Msn == HardwareInfoProvider.GetMotherboardSerialNumber());

                return !isQualityLicense || !isHardwareMatch;
            }
            catch (Exception e)
            {
                return true;
            }
        }

        private static bool LicenseExists(string licenseFilePath) => File.Exists(Path.Combine(licenseFilePath));

        /// <summary>
        /// isValid starts true and is only ever cleared: an empty file marks it false even if
        /// FromBytes later succeeds. A failed decode or a read error also nulls the license.
        /// </summary>
        private static void LoadLicenseFromFile(string licenseFilePath, out bool isValid, out IxremexLicense license)
        {
            try
            {
                isValid = true;
                var bytes = File.ReadAllBytes(licenseFilePath);

                if (bytes.Length == 0)
                {
                    isValid = false;
                }

                var decodedFromFileLicense = IxremexLicense.FromBytes(bytes, out license);

                if (!decodedFromFileLicense)
                {
                    isValid = false;
                    license = null;
                }
            }
            catch (Exception e)
            {
                isValid = false;
                license = null;
            }
        }

        /// <summary>
        /// Writes the re-serialized license, not the original file bytes, and overwrites whatever
        /// LicensePath held.
        /// </summary>
        private static void AddNewLicenseToIxremex(IxremexLicense newLicense)
        {
            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory));
            File.WriteAllBytes(LicensePath, newLicense.AsBytes());
        }

        public enum LicenseStatus
        {
            Active,

            Expired,

            NotFound,

            Invalid,

            ViolationDetected
        }
    }
}
