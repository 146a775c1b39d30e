/*
 * Identifies the Basler vendor module to the engine by the id "basler" and a fixed version.
 */
using RecEngine.Engine.Abstractions.VendorModules;

namespace RecEngine.VendorLibs.Basler;

public class BaslerModule : IVendorModule
{
    public static string ModuleId = "basler";
    public string Name => ModuleId;

    public string Version { get; private set; } = "1.0.0";
}
