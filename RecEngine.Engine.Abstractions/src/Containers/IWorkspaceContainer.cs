/*
 * Gathers several cameras for recording: cameras are added as capture sockets, StartRecording and
 * StopRecording take no camera so they act on the container as a whole, GetCurrentFrames returns
 * an array of frames for one timestamp, and SaveFramesToFile exports a single camera picked by its
 * connect id string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.Engine.Abstractions.Containers;

public interface IWorkspaceContainer : IDisposable
{
    void AddCaptureSockets(IEnumerable<IRecEngineCamera> cameras);
    void StartRecording();
    void StopRecording();
    Task<IVideoFrame[]> GetCurrentFrames(ReTimestamp timestamp, CancellationToken cancellationToken);
    Task<bool> SaveFramesToFile(string connectId, ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees);
}
