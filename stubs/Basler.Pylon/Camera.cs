// Stand-in for the pylon SDK (Basler.Pylon): the camera object, camera discovery and device info.
// A Camera binds to a plugged stand-in device by serial number; one open object holds the device
// at a time, as with a real camera.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Basler.Pylon
{
    public enum TimeoutHandling
    {
        Return
    }

    public class Camera : IDisposable
    {
        internal readonly Device Device;
        private readonly StreamGrabber _streamGrabber;

        /// <summary>
        /// Throws when no camera with this serial number is plugged.
        /// </summary>
        public Camera(string serialNumber)
        {
            Device = Device.Find(serialNumber) ?? throw new InvalidOperationException($"No camera with serial number {serialNumber} is attached.");
            CameraInfo = new CameraInfo(Device);
            _streamGrabber = new StreamGrabber(this);
            Parameters = new ParameterCollection(this);
        }

        public event EventHandler<EventArgs> CameraOpened;

        public ICameraInfo CameraInfo { get; }

        public IStreamGrabber StreamGrabber => _streamGrabber;

        public IParameterCollection Parameters { get; }

        public bool IsOpen { get; private set; }

        public bool IsConnected => IsOpen && Device.IsPlugged;

        /// <summary>
        /// Waits up to timeoutMs for the device to be plugged and free, then returns false.
        /// </summary>
        public bool Open(int timeoutMs, TimeoutHandling timeoutHandling)
        {
            if (IsOpen)
                return true;

            var deadline = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                lock (Device)
                {
                    if (Device.IsPlugged && Device.Holder == null)
                    {
                        Device.Holder = this;
                        IsOpen = true;
                        break;
                    }
                }

                if (Environment.TickCount64 >= deadline)
                    return false;
                Thread.Sleep(10);
            }

            CameraOpened?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Close()
        {
            _streamGrabber.Stop();
            lock (Device)
            {
                if (Device.Holder == this)
                    Device.Holder = null;
                IsOpen = false;
            }
        }

        public void Dispose() => Close();
    }

    public static class Configuration
    {
        /// <summary>
        /// The stand-in cameras always acquire continuously, so there is nothing to configure.
        /// </summary>
        public static void AcquireContinuous(object sender, EventArgs e)
        {
        }
    }

    public interface ICameraInfo
    {
        string this[string key] { get; }
    }

    public static class CameraInfoKey
    {
        public const string SerialNumber = "SerialNumber";
        public const string FriendlyName = "FriendlyName";
        public const string DeviceType = "DeviceType";
        public const string ModelName = "ModelName";
        public const string VendorName = "VendorName";
    }

    internal sealed class CameraInfo : ICameraInfo
    {
        private readonly Dictionary<string, string> _values;

        public CameraInfo(Device device) => _values = new Dictionary<string, string>
        {
            [CameraInfoKey.SerialNumber] = device.SerialNumber,
            [CameraInfoKey.FriendlyName] = $"Basler {device.ModelName} ({device.SerialNumber})",
            [CameraInfoKey.DeviceType] = "BaslerUsb",
            [CameraInfoKey.ModelName] = device.ModelName,
            [CameraInfoKey.VendorName] = "Basler",
        };

        public string this[string key] => _values[key];
    }

    public static class CameraFinder
    {
        /// <summary>
        /// Lists the plugged stand-in cameras (BASLER_STANDIN_CAMERAS).
        /// </summary>
        public static List<ICameraInfo> Enumerate()
        {
            var cameras = new List<ICameraInfo>();
            foreach (var serialNumber in Device.PluggedSerialNumbers())
                cameras.Add(new CameraInfo(Device.Find(serialNumber)));
            return cameras;
        }
    }
}
