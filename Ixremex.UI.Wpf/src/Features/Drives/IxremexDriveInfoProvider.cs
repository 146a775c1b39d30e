using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixremex.UI.Wpf.Features.Drives
{
    public record PhysicalDrive(string Model, string DriveType, string SerialNumber, int? TemperatureCelsius,
        int? WarningCompTempThreshold, int? CriticalCompTempThreshold, string SmartOverallHealthTestResult,
        int? PercentageUsed, int? Sensor1Temperature, int? Sensor2Temperature);

    public record LogicalVolume(string Letter, string VolumeLabel, double? TotalSpaceGB, double? UsedSpaceGB, double? FreeSpaceGB);

    /// <summary>
    /// Physical drives come from smartmontools' smartctl, found on the PATH; without it the list is
    /// empty. Logical volumes are the machine's ready drives. Both lists are built at once.
    /// </summary>
    public static class IxremexDriveInfoProvider
    {
        private const double BytesPerGB = 1024d * 1024d * 1024d;

        public static IEnumerable<PhysicalDrive> GetPhysicalDrivesInfo()
        {
            // A scan line reads e.g. "/dev/nvme0 -d nvme # /dev/nvme0, NVMe device": the part before
            // '#' is the device and its type, as smartctl takes them back.
            var scan = RunSmartctl("--scan");
            if (scan == null)
                return new List<PhysicalDrive>();

            return scan.Split('\n')
                .Select(line => line.Split('#')[0].Trim())
                .Where(device => device.Length > 0)
                .Select(device => ParsePhysicalDrive(device.Split(' ').SkipWhile(t => t != "-d").Skip(1).FirstOrDefault(),
                    RunSmartctl("-a " + device) ?? ""))
                .ToList();
        }

        /// <summary>
        /// Reads the NVMe lines of "smartctl -a" output, e.g. "Temperature Sensor 1:  35 Celsius" or
        /// "Percentage Used:  3%". A missing line leaves its field null.
        /// </summary>
        public static PhysicalDrive ParsePhysicalDrive(string driveType, string smartctlOutput)
        {
            var fields = smartctlOutput.Split('\n')
                .Where(line => line.Contains(':'))
                .Select(line => (Key: Regex.Replace(line[..line.IndexOf(':')], @"\s+", " ").Trim(), Value: line[(line.IndexOf(':') + 1)..].Trim()))
                .GroupBy(field => field.Key)
                .ToDictionary(group => group.Key, group => group.First().Value);

            string Text(string key) => fields.GetValueOrDefault(key);
            int? Number(string key) => int.TryParse(Text(key)?.Split(' ', '%')[0], out var number) ? number : null;

            return new PhysicalDrive(Text("Model Number"), driveType, Text("Serial Number"), Number("Temperature"),
                Number("Warning Comp. Temp. Threshold"), Number("Critical Comp. Temp. Threshold"),
                Text("SMART overall-health self-assessment test result"), Number("Percentage Used"),
                Number("Temperature Sensor 1"), Number("Temperature Sensor 2"));
        }

        public static IEnumerable<LogicalVolume> GetLogicalVolumesInfo()
        {
            return DriveInfo.GetDrives()
                .Where(drive => drive.IsReady)
                .Select(drive => new LogicalVolume(drive.Name.TrimEnd('\\'), drive.VolumeLabel,
                    drive.TotalSize / BytesPerGB, (drive.TotalSize - drive.TotalFreeSpace) / BytesPerGB, drive.TotalFreeSpace / BytesPerGB))
                .ToList();
        }

        private static string RunSmartctl(string arguments)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo("smartctl", arguments)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
            catch (Win32Exception)
            {
                // smartctl is not installed or not on the PATH.
                return null;
            }
        }
    }
}
