namespace RecEngine.Engine.Abstractions.VendorModules;

/// <summary>
/// Marks a camera vendor's module; nothing reads a module through it.
/// </summary>
public interface IVendorModule
{
}
