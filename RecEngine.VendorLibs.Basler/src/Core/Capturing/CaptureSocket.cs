/*
 * Adapts one camera to the capture-socket interface that the workspace container uses. The
 * socket's identity comes from the camera, starting and stopping capture map to grabbing, and
 * frame and export requests go straight to the camera's frame lookups. Close is the teardown path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Capture;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;

namespace RecEngine.VendorLibs.Basler.Core.Capturing
{
    public class CaptureSocket : ICaptureSocket
    {
        public ConnectId Id => Camera.Id;
        public IRecEngineCamera Camera { get; }

        public CaptureSocket(IRecEngineCamera camera)
        {
            Camera = camera;
        }

        public void Close()
        {
            // Close does nothing for a camera that is not connected; otherwise it stops an active
            // grab before disposing the camera.
            if (!Camera.IsConnected)
            {
                return;   
            }
            
            if (Camera.IsGrabbing)
            {
                Camera.StopGrabbing();
            }
            
            Camera.Dispose();
        }

        public async Task<IVideoFrame> GetFrame(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            // The camera lookup is started on a pool thread, and the same token also cancels that
            // start.
            return await Task.Run(() => Camera.Get(timestamp, cancellationToken), cancellationToken);
        }
        
        public async Task<bool> SaveFramesToFile(ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees)
        {
            return await Camera.GetRange(secondsToExport, updateProgress, path, rotationDegrees);
        }

        public void StartCapturing() => Camera.StartGrabbing();
        public void StopCapturing() => Camera.StopGrabbing();
    }
}
