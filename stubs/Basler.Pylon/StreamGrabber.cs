// Stand-in for the pylon SDK (Basler.Pylon): grabbing. Start runs the grabber's own thread, which
// raises ImageGrabbed at the camera's AcquisitionFrameRate with a Width x Height 8-bit frame of
// the current PixelFormat; the picture moves from frame to frame (pixel x,y of frame n is x+y+n).
using System;
using System.Diagnostics;
using System.Threading;

namespace Basler.Pylon
{
    /// <summary>
    /// Values are the GenICam pixel format codes.
    /// </summary>
    public enum PixelType
    {
        BayerGR8 = 0x01080008,
        BayerRG8 = 0x01080009,
        BayerGB8 = 0x0108000A,
        BayerBG8 = 0x0108000B,
        RGB8packed = 0x02180014,
        BGR8packed = 0x02180015
    }

    public enum ImageOrientation
    {
        TopDown = 0,
        BottomUp = 1
    }

    public enum GrabStrategy
    {
        OneByOne
    }

    public enum GrabLoop
    {
        ProvidedByStreamGrabber
    }

    public interface IGrabResult : IDisposable
    {
        bool GrabSucceeded { get; }
        int Width { get; }
        int Height { get; }
        PixelType PixelTypeValue { get; }
        long ID { get; }
        ImageOrientation Orientation { get; }
        object PixelData { get; }
    }

    public class ImageGrabbedEventArgs : EventArgs
    {
        internal ImageGrabbedEventArgs(IGrabResult grabResult) => GrabResult = grabResult;

        public IGrabResult GrabResult { get; }

        /// <summary>
        /// The stand-in hands out no cloned results, so there is nothing to release.
        /// </summary>
        public void DisposeGrabResultIfClone()
        {
        }
    }

    public interface IStreamGrabber
    {
        event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;
        bool IsGrabbing { get; }
        void Start(GrabStrategy strategy, GrabLoop grabLoop);
        void Stop();
    }

    internal sealed class GrabResult : IGrabResult
    {
        public GrabResult(long id, int width, int height, PixelType pixelType, byte[] pixelData)
        {
            ID = id;
            Width = width;
            Height = height;
            PixelTypeValue = pixelType;
            PixelData = pixelData;
        }

        public bool GrabSucceeded => PixelData != null;
        public int Width { get; }
        public int Height { get; }
        public PixelType PixelTypeValue { get; }
        public long ID { get; }
        public ImageOrientation Orientation => ImageOrientation.TopDown;
        public object PixelData { get; private set; }

        public void Dispose() => PixelData = null;
    }

    internal sealed class StreamGrabber : IStreamGrabber
    {
        private readonly Camera _camera;
        private Thread _thread;
        private volatile bool _stopRequested;

        public StreamGrabber(Camera camera) => _camera = camera;

        public event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;

        public bool IsGrabbing => _thread != null;

        /// <summary>
        /// The strategy and grabLoop arguments are ignored: this grabber always raises ImageGrabbed
        /// for each frame in turn on its own thread, which is what pylon does for OneByOne with
        /// ProvidedByStreamGrabber.
        /// </summary>
        public void Start(GrabStrategy strategy, GrabLoop grabLoop)
        {
            if (!_camera.IsOpen || IsGrabbing)
                throw new InvalidOperationException("The camera is not open or is already grabbing.");

            _camera.Device.Grabbing = true;
            _stopRequested = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "Stand-in grab " + _camera.Device.SerialNumber };
            _thread.Start();
        }

        /// <summary>
        /// Returns once the grab thread has ended: no ImageGrabbed is raised after it.
        /// </summary>
        public void Stop()
        {
            var thread = _thread;
            if (thread == null)
                return;

            _stopRequested = true;
            thread.Join();
            _thread = null;
            _camera.Device.Grabbing = false;
        }

        private void Run()
        {
            var device = _camera.Device;
            var width = (int)device.Get<long>("Width");
            var height = (int)device.Get<long>("Height");
            var pixelType = Enum.Parse<PixelType>(device.Get<string>("PixelFormat"));
            var due = Stopwatch.GetTimestamp();

            for (long id = 0; !_stopRequested; id++)
            {
                due += (long)(Stopwatch.Frequency / device.Get<double>("AcquisitionFrameRate"));
                var wait = Stopwatch.GetElapsedTime(Stopwatch.GetTimestamp(), due);
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                if (_stopRequested || !device.IsPlugged)
                    continue;

                var pixels = new byte[width * height];
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        pixels[y * width + x] = (byte)(x + y + id);

                using var result = new GrabResult(id, width, height, pixelType, pixels);
                try
                {
                    ImageGrabbed?.Invoke(_camera, new ImageGrabbedEventArgs(result));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ImageGrabbed handler failed: " + e.Message);
                }
            }
        }
    }
}
