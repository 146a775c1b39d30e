/*
 * Wraps a Basler camera's serial number as its connect id.
 */
using RecEngine.Engine.Abstractions.Camera;

namespace RecEngine.VendorLibs.Basler.Discovery;

public class BaslerConnectId : ConnectId
{
    public BaslerConnectId(string serialNumber) : base(serialNumber)
    {
    }
}
