/*
 * Drives one Basler camera through the Pylon API. Each grabbed frame that matches the preset's
 * size and pixel type gets a millisecond key built from its second and its arrival count. Its
 * pixels go to a disk ring buffer and its metadata into a sorted map. Get and GetRange read that
 * map under one lock and fetch pixel blocks back from disk, for a single frame or a video export.
 * The monitored constructor starts a background loop that rebuilds the Pylon camera object
 * whenever the connection drops. SetBuffer creates the map and disk buffer, so it has to run
 * before frames arrive.
 */
using System.Collections.ObjectModel;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Camera.Settings;
using RecEngine.VendorLibs.Basler.Core.FrameStore;
using RecEngine.VendorLibs.Basler.Core.FrameStore.LoopDiskBufferFrameStore;
using RecEngine.VendorLibs.Basler.Core.VideoExport;
using RecEngine.VendorLibs.Basler.Discovery;
using RecEngine.VendorLibs.Basler.ImageConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Basler.Pylon;

namespace RecEngine.VendorLibs.Basler.Camera
{
    public class BaslerCamera : IRecEngineCamera
    {
        private readonly CameraPreset _preset;
        private readonly SpecificCameraSettings _specificSettings;
        private readonly BaslerConnectId _baslerConnectId;

        private global::Basler.Pylon.Camera? _camera;
        private DateTime _lastFrameHandledTime;
        private long _loopWriterOffset;
        private long _loopCapacity;
        private CancellationTokenSource _cancellationTokenSource = new();
        private SortedDictionary<long, FpsMetadata> _fpsMetadataLoop = null!;
        private readonly object _fpsMetadataLoopLock = new();
        private DiskLoopBuffer _diskLoopBuffer = null!;
        private bool _conversionBufferAllocated = false;
        private int _fps, _frameWidth, _frameHeight, _secondsToKeep;
        private ReTimestamp _lastFpsTimestamp = ReTimestamp.Blank;
        private ReTimestamp _lastTimestamp;
        private ushort _currentFps = 0;
        public ConnectId Id => _baslerConnectId;
        public string Name => _camera?.CameraInfo[CameraInfoKey.FriendlyName] ?? string.Empty;
        public bool IsConnected => _camera?.IsConnected ?? false;
        public bool IsGrabbing => _camera?.StreamGrabber?.IsGrabbing ?? false;

        public Action CameraLostHandler { get; }
        public Action CameraReconnectedHandler { get; }
        public Func<bool> PlayAfterReconnect { get; }
        public Action<BitmapSource> HandleFrame { get; set; }
        public Action<string> UpdateCurrentFps { get; set; }
        public short? HandleFrameFrequency { get; set; }

        /// <summary>
        /// Opens the camera only when it is closed, waiting up to 2000 ms and getting false rather
        /// than an exception on timeout. It then runs the action and closes the camera again only
        /// if this call opened it. A null camera, a failed open or any exception, including one
        /// thrown by the action, ends with isSuccess false and a default result.
        /// </summary>
        public static void OpenCameraIfNeededToPerform<T>(global::Basler.Pylon.Camera? camera, Func<T> action, out bool isSuccess, out T result)
        {
            try
            {
                if (camera == null)
                {
                    isSuccess = false;
                    result = default!;
                    return;
                }

                var alreadyOpened = camera.IsOpen;
                var toOperate = alreadyOpened;
                if (!camera.IsOpen)
                {
                    toOperate = camera.Open(2000, TimeoutHandling.Return);
                }

                if (!toOperate)
                {
                    isSuccess = false;
                    result = default!;
                    return;
                }

                isSuccess = true;
                try
                {
                    result = action();
                }
                finally
                {
                    if (!alreadyOpened)
                    {
                        camera.Close();
                    }
                }
            }
            catch (Exception)
            {
                isSuccess = false;
                result = default!;
            }
        }

        /// <summary>
        /// Runs on a thread-pool task started by the monitored constructor. On a lost connection it
        /// reports the loss, throws away the old camera object and builds a new one. A failed open
        /// is retried on the next pass, and exceptions are swallowed so the loop keeps going.
        /// </summary>
        private void MonitorDevice(CancellationToken cancellationToken)
        {
            Console.WriteLine("Monitoring device " + (string)_baslerConnectId);
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var isConnected = _camera?.IsConnected ?? false;
                if (!isConnected)
                {
                    CameraLostHandler?.Invoke();
                    UpdateCurrentFps?.Invoke("Connection lost");
                    try
                    {
                        _camera?.Dispose();
                        _camera = new global::Basler.Pylon.Camera((string)_baslerConnectId);
                        // Handlers must be attached again on each new camera object. The
                        // disposed one takes its subscriptions with it. The opened handler goes
                        // on before Open, which raises it.
                        _camera.CameraOpened += Configuration.AcquireContinuous;
                        var open = _camera?.Open(2000, TimeoutHandling.Return);
                        if (open == true)
                        {
                            // The grab handler is attached only after a successful open, and the
                            // new settings accessor replaces the one bound to the disposed object.
                            _camera.StreamGrabber.ImageGrabbed += StreamGrabberOnImageGrabbed;
                            SettingsAccessor = new BaslerSettingsAccessor(_camera);

                            // Grabbing resumes only when the callback exists and returns true.
                            if (PlayAfterReconnect?.Invoke() ?? false)
                                Grab();

                            CameraReconnectedHandler?.Invoke();
                            UpdateCurrentFps?.Invoke("Connection restored");
                            Console.WriteLine("Connected SUCCESSFULLY!!!");
                        }
                        else
                        {
                            _camera?.Close();
                            _camera?.Dispose();
                            Console.WriteLine("Reconnecting failed ###########");
                        }

                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Camera physically disconnected");
                    }
                }

                // Cancellation is checked only at the top of each pass, so a cancelled loop
                // finishes its current pass and this sleep before it stops.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Sizes the loop for secondsToKeep seconds at fps frames per second: at 30 fps and 10 s
        /// the map keeps 300 entries, and the disk buffer gets the same capacity. The width and
        /// height stored here also size the preview conversion, and Dispose removes the same width
        /// times height times 3 of memory pressure.
        /// </summary>
        public void SetBuffer(string bufferUniqueName, int secondsToKeep, int fps, int frameWidth, int frameHeight)
        {
            _fps = fps;
            _frameWidth = frameWidth;
            _frameHeight = frameHeight;
            _secondsToKeep = secondsToKeep;
            _loopCapacity = (long)fps * secondsToKeep;
            _loopWriterOffset = 0;
            GC.AddMemoryPressure(_frameWidth * _frameHeight * 3);
            _conversionBufferAllocated = true;
            _fpsMetadataLoop = new SortedDictionary<long, FpsMetadata>();
            _diskLoopBuffer = new DiskLoopBuffer(frameWidth * frameHeight, _loopCapacity, bufferUniqueName, "temp");
        }

        /// <summary>
        /// Builds a camera with no monitor loop, callbacks, preset or specific settings.
        /// </summary>
        public static IRecEngineCamera CreateInstance(ConnectId connectId)
            => new BaslerCamera(connectId);

        public static IRecEngineCamera CreateMonitoredInstance(ConnectId connectId, Action cameraLostHandler,
            Action cameraReconnectedHandler, Func<bool> playAfterReconnect,
            Action<string> updateCurrentFps, CameraPreset preset,
            SpecificCameraSettings specificSettings)
        {
            return new BaslerCamera(connectId, cameraLostHandler, cameraReconnectedHandler, playAfterReconnect, updateCurrentFps, preset, specificSettings);
        }

        private BaslerCamera(ConnectId connectId)
        {
            _baslerConnectId = new BaslerConnectId((string)connectId);
            _camera = new global::Basler.Pylon.Camera((string)connectId);
            SettingsAccessor = new BaslerSettingsAccessor(_camera);
        }

        /// <summary>
        /// All setup sits in a try whose failures are ignored, so the object is built even if the
        /// Pylon camera cannot be created. The monitor loop then finds it disconnected and keeps
        /// trying to build it.
        /// </summary>
        private BaslerCamera(ConnectId connectId, Action cameraLostHandler, Action cameraReconnectedHandler,
            Func<bool> playAfterReconnect, Action<string> updateCurrentFps, CameraPreset preset, SpecificCameraSettings specificSettings)
        {
            try
            {
                CameraLostHandler = cameraLostHandler;
                CameraReconnectedHandler = cameraReconnectedHandler;
                PlayAfterReconnect = playAfterReconnect;
                UpdateCurrentFps = updateCurrentFps;
                _preset = preset;
                _specificSettings = specificSettings;
                _baslerConnectId = new BaslerConnectId((string)connectId);
                _camera = new global::Basler.Pylon.Camera((string)_baslerConnectId);
                // Set before any Open, so each open configures continuous acquisition.
                _camera.CameraOpened += Configuration.AcquireContinuous;
                _camera.StreamGrabber.ImageGrabbed += StreamGrabberOnImageGrabbed;
                SettingsAccessor = new BaslerSettingsAccessor(_camera);
            }
            catch (Exception)
            {
            }

            Task.Run(() => MonitorDevice(_cancellationTokenSource.Token));
        }
        public ICameraSettingsAccessor SettingsAccessor { get; private set; }

        /// <summary>
        /// Open waits up to 2000 ms and returns false on timeout, which this method ignores.
        /// </summary>
        public void Connect()
        {
            if(IsConnected)
                return;

            _camera?.Open(2000, TimeoutHandling.Return);
        }

        /// <summary>
        /// Grabbing is stopped before the camera is closed.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected)
                return;
            if (IsGrabbing) StopGrabbing();
            _camera?.Close();
        }

        /// <summary>
        /// Opens the camera when needed and gives up quietly if that fails; any exception is
        /// reported as text through UpdateCurrentFps.
        /// </summary>
        public void StartGrabbing()
        {
            try
            {
                if (!IsConnected)
                {
                    var open = _camera?.Open(2000, TimeoutHandling.Return) ?? false;
                    if (!open)
                    {
                        return;
                    }
                }

                Grab();
            }
            catch (Exception e)
            {
                UpdateCurrentFps?.Invoke(e.Message);
            }
        }

        /// <summary>
        /// With GrabLoop.ProvidedByStreamGrabber, Pylon runs the grab loop on its own thread and
        /// raises ImageGrabbed there. The handler below therefore runs alongside Get and GetRange,
        /// which is why the map is guarded by a lock.
        /// </summary>
        private void Grab()
            => _camera.StreamGrabber.Start(GrabStrategy.OneByOne, GrabLoop.ProvidedByStreamGrabber);

        private void StreamGrabberOnImageGrabbed(Object sender, ImageGrabbedEventArgs e)
        {
            if (e.GrabResult.GrabSucceeded)
            {
                int width = e.GrabResult.Width, height = e.GrabResult.Height;
                var pixelType = e.GrabResult.PixelTypeValue.ToString();
                // A frame whose size or pixel type differs from the preset is not stored; the
                // status text is the only sign of it.
                if (width != _preset.FrameWidth || height != _preset.FrameHeight || pixelType != _specificSettings.PixelType)
                {
                    UpdateCurrentFps.Invoke("Invalid camera settings");
                    e.GrabResult?.Dispose();
                    return;
                }

                var timestamp = ReTimestamp.Now;
                // The count of frames in the current second becomes the millisecond part of the
                // key. Once 999 frames are stamped in one second, this waits for the next second
                // so keys stay inside their second.
                while (timestamp.AsSeconds == _lastTimestamp.AsSeconds && _currentFps >= 999)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(1));
                    timestamp = ReTimestamp.Now;
                }

                _lastTimestamp = timestamp;

                // A new second first reports the previous second's count against the target, for
                // example "28/30", then restarts the count at 1.
                if (timestamp.DiffInSeconds(_lastFpsTimestamp) == 0)
                {
                    _currentFps++;
                }
                else
                {
                    if (UpdateCurrentFps.GetInvocationList()?.Length > 0)
                    {
                        UpdateCurrentFps.Invoke($"{_currentFps}/{_fps}");
                    }

                    _currentFps = 1;
                    _lastFpsTimestamp =
                        ReTimestamp.FromMilliseconds(timestamp.AsSeconds * 1000 + _currentFps);
                }

                // The key holds the second and the frame's place in it, not its real millisecond:
                // the third frame grabbed in second 1000 gets 1000003. Keys therefore sort in grab
                // order, and a key divided by 1000 gives its second.
                timestamp =
                    ReTimestamp.FromMilliseconds(timestamp.AsSeconds * 1000 + _currentFps);

                // Offset is the disk slot this frame is written to.
                var fpsTempMetadata = new FpsMetadata(_loopWriterOffset, timestamp
                    , (string)_baslerConnectId, e.GrabResult.ID.ToString(),
                    e.GrabResult.Width, e.GrabResult.Height, (int)e.GrabResult.Orientation,
                    (int)e.GrabResult.PixelTypeValue);

                // The pixels go to disk before their key is added. There is one more disk slot than
                // kept entries, so no kept entry points at the slot being written.
                _diskLoopBuffer.AddBlock(fpsTempMetadata.Offset, (byte[])e.GrabResult.PixelData);

                // When full, the smallest key (the oldest frame) is dropped, so the metadata never
                // holds more than fps times secondsToKeep entries. Readers take the same lock.
                lock (_fpsMetadataLoopLock)
                {
                    if (_fpsMetadataLoop.Count == _loopCapacity)
                    {
                        var first = _fpsMetadataLoop.Keys.First();
                        _fpsMetadataLoop.Remove(first);
                    }

                    _fpsMetadataLoop.Add(fpsTempMetadata.Timestamp.AsMilliseconds, fpsTempMetadata);
                }

                // HandleFrameFrequency is the minimum number of milliseconds between previews: at
                // 100, about ten frames a second are demosaiced and passed to HandleFrame, and
                // null turns previews off. The first frame always qualifies, since
                // _lastFrameHandledTime starts at its default.
                if (HandleFrameFrequency != null)
                {
                    var now = DateTime.Now;
                    if ((now - _lastFrameHandledTime).TotalMilliseconds >= HandleFrameFrequency)
                    {
                        _lastFrameHandledTime = now;
                        HandleFrame.Invoke(ImageConverter.ImageConverter.ConvertToBitmapSource(
                            BaslerImageConverter.DemosaicFrame((byte[])e.GrabResult.PixelData, fpsTempMetadata.Width, fpsTempMetadata.Height,
                                fpsTempMetadata.ImageOrientation, fpsTempMetadata.PixelType), _frameWidth, _frameHeight));
                    }
                }

                // The offset runs from 0 up to and including _loopCapacity before wrapping: with a
                // capacity of 300 it takes 301 values, 0 through 300, then returns to 0.
                if (_loopWriterOffset < _loopCapacity)
                {
                    _loopWriterOffset++;
                }
                else
                {
                    _loopWriterOffset = 0;
                }
            }

            // Also runs for failed grabs, so every grab result is released.
            e.GrabResult?.Dispose();
            e.DisposeGrabResultIfClone();
        }

        /// <summary>
        /// Also detaches the open handler, so a later Open of this same object skips
        /// continuous-acquisition setup; the monitor loop attaches it again to any rebuilt object.
        /// </summary>
        public void StopGrabbing()
        {
            if (IsGrabbing)
            {
                _camera.StreamGrabber.Stop();
                _camera.CameraOpened -= Configuration.AcquireContinuous;
            }
        }

        /// <summary>
        /// Picks a frame stored in the same second as the timestamp and reads its pixels from disk
        /// on the thread pool. A cancelled token or a second with no frames yields a blank frame.
        /// </summary>
        public async Task<IVideoFrame> Get(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return VideoFrame.Blank;

            var closestFpsMetadata = FindClosestFps(timestamp, cancellationToken);

            if (closestFpsMetadata.IsBlank)
                return VideoFrame.Blank;

            var frameBytes = await Task.Run(async () =>
                await _diskLoopBuffer.GetBlock(closestFpsMetadata.Offset), cancellationToken);

            return new VideoFrame(closestFpsMetadata.CameraId, closestFpsMetadata.FrameId, frameBytes, closestFpsMetadata.Timestamp, closestFpsMetadata.Width, closestFpsMetadata.Height,
                closestFpsMetadata.ImageOrientation, closestFpsMetadata.PixelType, closestFpsMetadata.IsBlank);
        }

        /// <summary>
        /// Gathers the stored frames whose second is among the requested ones, in key order, which
        /// is grab order, and passes their disk offsets to the exporter. Returns true once the
        /// export finishes.
        /// </summary>
        public async Task<bool> GetRange(ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees)
        {
            var secToExport = secondsToExport.Select(s => s.AsSeconds).ToArray();
            (long Offset, int ImageOrientation, int PixelType)[] fpsMetadataForFps;
            lock (_fpsMetadataLoopLock)
                fpsMetadataForFps = _fpsMetadataLoop.Where(m => secToExport.Contains(m.Key / 1000))
                    .OrderBy(m => m.Key)
                    .Select(m => (m.Value.Offset, m.Value.ImageOrientation, m.Value.PixelType))
                    .Distinct().ToArray();

            var fileVideoExporter = new FileVideoExporter();
            await fileVideoExporter.Export(
                new ReadOnlyCollection<(long Offset, int ImageOrientation, int PixelType)>(fpsMetadataForFps),
                _diskLoopBuffer, _fps, _frameWidth, _frameHeight, rotationDegrees, updateProgress, path);

            return true;
        }

        /// <summary>
        /// Chooses by position within the second, not by time: with n keys and millisecond part m,
        /// the index is round((n - 1) × m / 1000). With 30 frames and m = 500, 14.5 rounds to even,
        /// giving index 14; m = 999 gives 28.97, so index 29, the last frame.
        /// </summary>
        private FpsMetadata FindClosestFps(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            long[] allFpsOfSecond;
            lock (_fpsMetadataLoopLock)
                allFpsOfSecond = _fpsMetadataLoop.Where(k => k.Key / 1000 == timestamp.AsSeconds).Select(k => k.Key).ToArray();
            if (allFpsOfSecond.Length == 0 || cancellationToken.IsCancellationRequested)
                return FpsMetadata.Blank;

            var millisecondsInRange = timestamp.AsMilliseconds % 1000;
            var relativeMillisecondsInRange = (double)millisecondsInRange / 1000;
            var index = (ushort)Math.Round((allFpsOfSecond.Length - 1) * relativeMillisecondsInRange, 0);
            var closest = allFpsOfSecond[index];
            
            // The lock is released between the two steps, so the chosen entry may have been
            // evicted meanwhile; that case returns Blank.
            lock (_fpsMetadataLoopLock)
                return _fpsMetadataLoop.TryGetValue(closest, out var fpsMetadata) ? fpsMetadata : FpsMetadata.Blank;
        }

        /// <summary>
        /// Cancels the monitor loop first so it does not rebuild the camera during teardown. It
        /// then stops grabbing, closes the camera, and releases the disk buffer, memory pressure,
        /// camera and token source in that order.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("Disposing camera " + _baslerConnectId.Value);
            if (!_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource.Cancel();

            if (IsConnected)
                Disconnect();

            _diskLoopBuffer?.Dispose();
            if (_conversionBufferAllocated)
                GC.RemoveMemoryPressure(_frameWidth * _frameHeight * 3);

            _camera?.Dispose();
            _cancellationTokenSource.Dispose();
            Console.WriteLine("Camera disposed " + _baslerConnectId.Value);
        }
    }
}
