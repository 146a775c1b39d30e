namespace RecEngine.Engine.Abstractions.Camera.Settings;

/// <summary>
/// Stored as a number inside saved presets, so the numbers must not change.
/// </summary>
public enum PropertyGetResult
{
    Success = 0,
    Failed = 1,
    NotSupported = 2
}
