namespace RecEngine.Engine.Abstractions.FrameStore;

/// <summary>
/// Marks a store of video frames; nothing reads a store through it.
/// </summary>
public interface IFrameStore
{
}
