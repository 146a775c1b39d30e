/*
 * Capture endpoint for one camera, keyed by ConnectId: it starts and stops capturing, returns the
 * frame for a timestamp, and writes a list of seconds to a file at path with a rotation, reporting
 * progress through a callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.Engine.Abstractions.Capture;

public interface ICaptureSocket
{
    ConnectId Id { get; }
    void Close();
    Task<IVideoFrame> GetFrame(ReTimestamp timestamp, CancellationToken cancellationToken);
    Task<bool> SaveFramesToFile(ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees);
    void StartCapturing();
    void StopCapturing();
}
