/*
 * Checks IxremexDriveInfoProvider's two sources. Logical volumes are compared against DriveInfo,
 * and physical drives are parsed from smartctl text, including the cases where lines are missing
 * or smartctl cannot be found on PATH.
 */
using System;
using System.IO;
using System.Linq;
using Ixremex.UI.Wpf.Features.Drives;
using Xunit;

namespace Ixremex.Tests
{
    public class DriveInfoTests
    {
        [Fact]
        public void LogicalVolumesAreTheReadyDrivesWithConsistentSizes()
        {
            var volumes = IxremexDriveInfoProvider.GetLogicalVolumesInfo().ToList();

            // Same drives in the same order, each name without its trailing backslash, so "C:\"
            // becomes "C:".
            Assert.Equal(DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name.TrimEnd('\\')), volumes.Select(v => v.Letter));
            Assert.All(volumes, v =>
            {
                Assert.True(v.TotalSpaceGB >= 0 && v.UsedSpaceGB >= 0 && v.FreeSpaceGB >= 0);
                // Used plus free must equal total to six decimal places.
                Assert.Equal(v.TotalSpaceGB.Value, v.UsedSpaceGB.Value + v.FreeSpaceGB.Value, 6);
            });
        }

        [Fact]
        public void SmartctlNvmeOutputFillsTheDriveFields()
        {
            var output = string.Join("\r\n",
                "smartctl 7.4 2023-08-01 r5530 [x86_64-w64-mingw32-w10-b19045] (sf-7.4-1)",
                "=== START OF INFORMATION SECTION ===",
                "Model Number:                       Example NVMe SSD 1TB",
                "Serial Number:                      SN0123456789",
                "Local Time is:                      Mon Mar  3 10:15:42 2025",
                "Warning  Comp. Temp. Threshold:     82 Celsius",
                "Critical Comp. Temp. Threshold:     85 Celsius",
                "=== START OF SMART DATA SECTION ===",
                "SMART overall-health self-assessment test result: PASSED",
                "Temperature:                        41 Celsius",
                "Available Spare:                    100%",
                "Percentage Used:                    3%",
                "Temperature Sensor 1:               41 Celsius",
                "Temperature Sensor 2:               47 Celsius");

            var drive = IxremexDriveInfoProvider.ParsePhysicalDrive("nvme", output);

            // Fields map to model, device type, serial, temperature, warning and critical
            // thresholds, health result, percentage used and the two sensors; Available Spare and
            // Local Time are not among the expected values.
            Assert.Equal(new PhysicalDrive("Example NVMe SSD 1TB", "nvme", "SN0123456789", 41, 82, 85, "PASSED", 3, 41, 47), drive);
        }

        [Fact]
        public void LinesSmartctlDoesNotPrintLeaveTheirFieldsEmpty()
        {
            // Lines here end in "\n" only, and the temperature is given as "unknown".
            var drive = IxremexDriveInfoProvider.ParsePhysicalDrive("sat",
                "Serial Number:    WD-123\nSMART overall-health self-assessment test result: FAILED!\nTemperature:      unknown\n");

            // Missing lines and the unparsed temperature come back null, and the health text keeps
            // its "!".
            Assert.Equal(new PhysicalDrive(null, "sat", "WD-123", null, null, null, "FAILED!", null, null, null), drive);
        }
    }

    /// <summary>
    /// PATH is process-wide, so this test sits in a collection of its own.
    /// </summary>
    [Collection("ProcessEnvironment")]
    public class MissingSmartctlTests
    {
        [Fact]
        public void WithoutSmartctlThereAreNoPhysicalDrives()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            var emptyDir = Directory.CreateTempSubdirectory().FullName;
            // With an empty temporary folder as the whole PATH, no smartctl executable can be
            // found.
            Environment.SetEnvironmentVariable("PATH", emptyDir);
            try
            {
                Assert.Empty(IxremexDriveInfoProvider.GetPhysicalDrivesInfo());
            }
            finally
            {
                // PATH is restored in finally, so a failing assertion does not leave later tests
                // with the empty PATH.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
