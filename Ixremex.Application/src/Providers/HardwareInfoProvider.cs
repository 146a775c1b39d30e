/*
 * Reads hardware identifiers through WMI queries on Win32_Processor and Win32_BaseBoard, returning
 * the requested property of the first row as a string. Both methods turn every failure into the
 * same "Unknown" result and write the exception message to the console.
 */
using System;
using System.Management;

namespace Ixremex.Application.Providers
{
    public static class HardwareInfoProvider
    {
        public static string GetCpuId()
        {
            try
            {
                var mbs = new ManagementObjectSearcher($"SELECT ProcessorId FROM Win32_Processor");

                // The loop returns on its first row, so with several processors only the first
                // one's id is reported.
                foreach (ManagementObject mo in mbs.Get())
                {
                    // A null property value makes ToString throw, and that lands in the catch
                    // below like any other WMI error.
                    return mo["ProcessorId"].ToString(); // Return the first CPU serial number found
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while getting the CPU serial number: " + ex.Message);
            }

            // Reached both when the query returns no rows and after a caught exception, so callers
            // cannot tell the two apart.
            return "Unknown";
        }

        public static string GetMotherboardSerialNumber()
        {
            try
            {
                var mbs = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");

                // Same first-row-wins pattern as GetCpuId, applied to the baseboard query.
                foreach (ManagementObject mo in mbs.Get())
                {
                    return mo["SerialNumber"].ToString(); // Return the first motherboard serial number found
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while getting the motherboard ID: " + ex.Message);
            }

            // As above, an empty query result and a failure both end here.
            return "Unknown";
        }
    }
}
