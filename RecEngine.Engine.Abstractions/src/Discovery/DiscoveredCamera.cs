using RecEngine.Engine.Abstractions.Camera;

namespace RecEngine.Engine.Abstractions.Discovery;

/// <summary>
/// A camera found by a discovery service. The name and the vendor module id are taken, not kept.
/// </summary>
public abstract class DiscoveredCamera
{
    public ConnectId ConnectId { get; }
    public string InterfaceType { get; }
    public string Model { get; }
    public string Vendor { get; }
    public string SerialNumber { get; }

    protected DiscoveredCamera(ConnectId connectId, string name, string interfaceType, string model, string vendor, string serialNumber, string moduleId)
    {
        ConnectId = connectId;
        InterfaceType = interfaceType;
        Model = model;
        Vendor = vendor;
        SerialNumber = serialNumber;
    }
}
