// Stand-in for the pylon SDK (Basler.Pylon), written for this repository: the cameras behind it.
// Which cameras are plugged is read from the environment variable BASLER_STANDIN_CAMERAS
// (comma-separated serial numbers; unset or empty means none). Each camera keeps its parameters
// in memory per serial number, so values survive from one Camera object to the next.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Basler.Pylon
{
    internal sealed class Device
    {
        private static readonly ConcurrentDictionary<string, Device> Known = new();

        public readonly string SerialNumber;
        public readonly Dictionary<string, Slot> Slots;
        public Camera Holder;
        public bool Grabbing;

        private Device(string serialNumber)
        {
            SerialNumber = serialNumber;
            string[] userSets = { "Default", "UserSet1", "UserSet2", "UserSet3" };
            Slots = new Dictionary<string, Slot>
            {
                ["Width"] = new Slot(1920L, 16, 1920, lockedWhileGrabbing: true),
                ["Height"] = new Slot(1200L, 16, 1200, lockedWhileGrabbing: true),
                ["AcquisitionFrameRateEnable"] = new Slot(false),
                ["AcquisitionFrameRate"] = new Slot(30d, 1, 160),
                ["Gain"] = new Slot(0d, 0, 24),
                ["ExposureTime"] = new Slot(5000d, 19, 1000000),
                ["LightSourcePreset"] = new Slot("Daylight5000K", "Off", "Daylight5000K", "Daylight6500K", "Tungsten2800K"),
                ["PixelFormat"] = new Slot("BayerRG8", "BayerRG8", "BayerGR8", "BayerGB8", "BayerBG8") { LockedWhileGrabbing = true },
                ["DeviceUserID"] = new Slot(string.Empty, 0, 16),
                ["UserSetSelector"] = new Slot("Default", userSets),
                ["UserSetDefault"] = new Slot("Default", userSets),
                ["UserSetSave"] = new Slot((object)null),
            };
        }

        public static IReadOnlyList<string> PluggedSerialNumbers() =>
            (Environment.GetEnvironmentVariable("BASLER_STANDIN_CAMERAS") ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();

        public static Device Find(string serialNumber) =>
            PluggedSerialNumbers().Contains(serialNumber) ? Known.GetOrAdd(serialNumber, s => new Device(s)) : null;

        public bool IsPlugged => PluggedSerialNumbers().Contains(SerialNumber);

        public string ModelName => "acA1920-40uc";

        public T Get<T>(string name) => (T)Slots[name].Value;
    }

    /// <summary>
    /// One parameter of a stand-in camera: its value, range (numbers) or entries (enumerations, strings: max length).
    /// </summary>
    internal sealed class Slot
    {
        public object Value;
        public readonly double Minimum, Maximum;
        public readonly string[] Entries = Array.Empty<string>();
        public bool LockedWhileGrabbing;

        public Slot(object value, double minimum = 0, double maximum = 0, bool lockedWhileGrabbing = false)
        {
            Value = value;
            Minimum = minimum;
            Maximum = maximum;
            LockedWhileGrabbing = lockedWhileGrabbing;
        }

        public Slot(string value, params string[] entries) : this((object)value) => Entries = entries;
    }
}
