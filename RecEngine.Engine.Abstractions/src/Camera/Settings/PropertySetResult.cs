/*
 * Outcome of a settings setter; unlike reads, there is no NotSupported case.
 */
namespace RecEngine.Engine.Abstractions.Camera.Settings;

public enum PropertySetResult
{
    Success = 0,
    Failed = 1
}
