/*
 * Describes a found Basler camera, using the serial number as both connect id and serial, tagged
 * with BaslerModule.ModuleId.
 */
using RecEngine.Engine.Abstractions.Discovery;

namespace RecEngine.VendorLibs.Basler.Discovery;

public class BaslerDiscoveredCamera : DiscoveredCamera
{
    public BaslerDiscoveredCamera(string serialNumber, string name, string interfaceType, string model, string vendor) : base(new BaslerConnectId(serialNumber), name, interfaceType, model, vendor, serialNumber, BaslerModule.ModuleId)
    {
    }
}
