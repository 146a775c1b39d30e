using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.Engine.Abstractions.Camera;

public interface IRecEngineCamera : IDisposable
{
    ConnectId Id { get; }
    string Name { get; }
    bool IsConnected { get; }
    bool IsGrabbing { get; }
    ICameraSettingsAccessor SettingsAccessor { get; }

    /// <summary>
    /// Called on the grab thread with a frozen frame, at most once per HandleFrameFrequency ms; null
    /// means no previews.
    /// </summary>
    Action<BitmapSource> HandleFrame { get; set; }
    short? HandleFrameFrequency { get; set; }

    /// <summary>
    /// Must be called before grabbing starts.
    /// </summary>
    void SetBuffer(string bufferUniqueName, int secondsToKeep, int fps, int frameWidth, int frameHeight);
    void StartGrabbing();
    void StopGrabbing();

    /// <summary>
    /// A blank frame when cancelled or when the second has no frame.
    /// </summary>
    Task<IVideoFrame> Get(ReTimestamp timestamp, CancellationToken cancellationToken);
    Task<bool> GetRange(ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees);
}
