/*
 * Keeps the capture sockets for one workspace, one per camera id, and fans recording, frame and
 * export calls out to them. Cameras enter through AddCaptureSockets, which wraps each one in a
 * CaptureSocket. RemoveCaptureSocket and Dispose both close sockets, but only removal takes a
 * socket out of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Capture;
using RecEngine.Engine.Abstractions.Containers;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Core.Capturing;

namespace RecEngine.VendorLibs.Basler.Core.Containers
{
    public sealed class WorkspaceContainer : IWorkspaceContainer
    {
        private readonly List<ICaptureSocket> _captureSockets = new List<ICaptureSocket>();

        public void AddCaptureSockets(IEnumerable<IRecEngineCamera> cameras)
        {
            foreach (var camera in cameras)
            {
                // A camera whose id is already present is skipped; later cameras in the same call
                // are still added.
                if (_captureSockets.Any(socket => socket.Id.Value == camera.Id.Value))
                {
                    continue;
                }
                
                _captureSockets.Add(new CaptureSocket(camera));
            }
        }

        public void RemoveCaptureSocket(ConnectId connectId)
        {
            var socketIndex = GetSocketIndex(connectId);

            if (socketIndex == null)
            {
                return;
            }

            _captureSockets[socketIndex.Value].Close();
            _captureSockets.RemoveAt(socketIndex.Value);
        }

        public void StartRecording()
        {
            Parallel.ForEach(_captureSockets, (socket) =>
            {
                // Each socket's StartCapturing is queued on a pool task that is not awaited, so
                // this method can return before any camera has started grabbing.
                Task.Run(socket.StartCapturing);
            });
        }

        public void StopRecording() =>
            Parallel.ForEach(_captureSockets, (socket) =>
            {
                socket.StopCapturing();
            });

        public async Task<IVideoFrame[]> GetCurrentFrames(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            var currentFrames = new IVideoFrame[_captureSockets.Count];

            // Frames are fetched one socket at a time, in list order. If cancellation is seen
            // before any socket, the frames already fetched are dropped and an empty array is
            // returned.
            for (int i = 0; i < _captureSockets.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return Array.Empty<IVideoFrame>();
                }

                currentFrames[i] = await _captureSockets[i].GetFrame(timestamp, cancellationToken);
            }

            return currentFrames;
        }
        
        public async Task<bool> SaveFramesToFile(string connectId, ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees)
        {
            // Sockets are matched by the id's string conversion. No match returns false, and more
            // than one match makes SingleOrDefault throw.
            var captureSocket = _captureSockets.SingleOrDefault(cs => (string)cs.Id == connectId);

            if (captureSocket == null)
                return false;

            return await captureSocket.SaveFramesToFile(secondsToExport, updateProgress, path, rotationDegrees);
        }

        private int? GetSocketIndex(ConnectId connectId)
        {
            var index = _captureSockets
                .FindIndex(socket => socket.Id.Equals(connectId));

            // FindIndex gives -1 when nothing matches; that becomes null so callers test for
            // absence rather than a sentinel.
            return index < 0 ? null : index;
        }

        /// <summary>
        /// Closes every socket in parallel but leaves them in the list.
        /// </summary>
        public void Dispose() =>
            Parallel.ForEach(_captureSockets, (socket) =>
            {
                socket.Close();
            });
    }
}
