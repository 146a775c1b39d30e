// Stand-in for the pylon SDK (Basler.Pylon): camera parameters by key (PLCamera). A parameter is
// readable only while its camera is open; setting checks writability and range instead of
// throwing. A parameter the stand-in camera lacks is an empty one: not readable, not writable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Basler.Pylon
{
    public abstract class ParameterName
    {
        protected ParameterName(string name) => Name = name;

        public string Name { get; }
    }

    public class FloatName : ParameterName { public FloatName(string name) : base(name) { } }
    public class IntegerName : ParameterName { public IntegerName(string name) : base(name) { } }
    public class BooleanName : ParameterName { public BooleanName(string name) : base(name) { } }
    public class StringName : ParameterName { public StringName(string name) : base(name) { } }
    public class EnumName : ParameterName { public EnumName(string name) : base(name) { } }
    public class CommandName : ParameterName { public CommandName(string name) : base(name) { } }

    public static class PLCamera
    {
        public sealed class UserSetEnumName : EnumName
        {
            public UserSetEnumName(string name) : base(name) { }

            /// <summary>
            /// Only UserSet1 is offered here, whereas pylon's user set selectors also list Default
            /// and further user sets.
            /// </summary>
            public string UserSet1 => "UserSet1";
        }

        public static readonly FloatName AcquisitionFrameRate = new("AcquisitionFrameRate");
        public static readonly FloatName AcquisitionFrameRateAbs = new("AcquisitionFrameRateAbs");
        public static readonly BooleanName AcquisitionFrameRateEnable = new("AcquisitionFrameRateEnable");
        public static readonly FloatName Gain = new("Gain");
        public static readonly IntegerName GainRaw = new("GainRaw");
        public static readonly FloatName GainAbs = new("GainAbs");
        public static readonly FloatName ExposureTime = new("ExposureTime");
        public static readonly FloatName ExposureTimeAbs = new("ExposureTimeAbs");
        public static readonly EnumName LightSourcePreset = new("LightSourcePreset");
        public static readonly EnumName LightSourceSelector = new("LightSourceSelector");
        public static readonly EnumName BslLightSourcePreset = new("BslLightSourcePreset");
        public static readonly IntegerName Width = new("Width");
        public static readonly IntegerName Height = new("Height");
        public static readonly StringName DeviceUserID = new("DeviceUserID");
        public static readonly EnumName PixelFormat = new("PixelFormat");
        public static readonly EnumName UserSetDefaultSelector = new("UserSetDefaultSelector");
        public static readonly UserSetEnumName UserSetSelector = new("UserSetSelector");
        public static readonly UserSetEnumName UserSetDefault = new("UserSetDefault");
        public static readonly CommandName UserSetSave = new("UserSetSave");
    }

    public interface IParameterCollection
    {
        IFloatParameter this[FloatName name] { get; }
        IIntegerParameter this[IntegerName name] { get; }
        IBooleanParameter this[BooleanName name] { get; }
        IStringParameter this[StringName name] { get; }
        IEnumParameter this[EnumName name] { get; }
        ICommandParameter this[CommandName name] { get; }
    }

    public interface IFloatParameter
    {
        bool IsReadable { get; }
        bool IsWritable { get; }
        double GetMinimum();
        double GetValue();
        double GetMaximum();
        bool TrySetValue(double value);
    }

    public interface IIntegerParameter
    {
        bool IsReadable { get; }
        bool IsWritable { get; }
        long GetMinimum();
        long GetValue();
        long GetMaximum();
        bool TrySetValue(long value);
    }

    public interface IBooleanParameter
    {
        bool IsWritable { get; }
        bool TrySetValue(bool value);
    }

    public interface IStringParameter
    {
        bool IsReadable { get; }
        string GetValueOrDefault(string defaultValue);
        long GetMaxLength();
    }

    public interface IEnumParameter
    {
        bool IsReadable { get; }
        bool IsWritable { get; }
        string GetValue();
        IEnumerable<string> GetAllValues();
        bool CanSetValue(string value);
        bool TrySetValue(string value);
    }

    public interface ICommandParameter
    {
        bool TryExecute();
    }

    internal sealed class ParameterCollection : IParameterCollection
    {
        private readonly Camera _camera;

        public ParameterCollection(Camera camera) => _camera = camera;

        public IFloatParameter this[FloatName name] => new Parameter(_camera, name.Name);
        public IIntegerParameter this[IntegerName name] => new Parameter(_camera, name.Name);
        public IBooleanParameter this[BooleanName name] => new Parameter(_camera, name.Name);
        public IStringParameter this[StringName name] => new Parameter(_camera, name.Name);
        public IEnumParameter this[EnumName name] => new Parameter(_camera, name.Name);
        public ICommandParameter this[CommandName name] => new Parameter(_camera, name.Name);
    }

    /// <summary>
    /// Its TryExecute runs nothing and changes no slot; it only reports whether the command may
    /// run. Pylon's TryExecute executes the command on the camera.
    /// </summary>
    internal sealed class Parameter : IFloatParameter, IIntegerParameter, IBooleanParameter, IStringParameter, IEnumParameter, ICommandParameter
    {
        private readonly Camera _camera;
        private readonly string _name;

        public Parameter(Camera camera, string name)
        {
            _camera = camera;
            _name = name;
        }

        private Slot Slot => _camera.Device.Slots.TryGetValue(_name, out var slot) ? slot : null;

        public bool IsReadable => _camera.IsOpen && Slot != null;

        public bool IsWritable => IsReadable && !(Slot.LockedWhileGrabbing && _camera.Device.Grabbing);

        private Slot Readable => IsReadable ? Slot : throw new InvalidOperationException($"Parameter {_name} is not readable.");

        double IFloatParameter.GetMinimum() => Readable.Minimum;
        double IFloatParameter.GetValue() => (double)Readable.Value;
        double IFloatParameter.GetMaximum() => Readable.Maximum;
        public bool TrySetValue(double value) => TrySet(value, value >= Slot?.Minimum && value <= Slot?.Maximum);

        long IIntegerParameter.GetMinimum() => (long)Readable.Minimum;
        long IIntegerParameter.GetValue() => (long)Readable.Value;
        long IIntegerParameter.GetMaximum() => (long)Readable.Maximum;
        public bool TrySetValue(long value) => TrySet(value, value >= Slot?.Minimum && value <= Slot?.Maximum);

        public bool TrySetValue(bool value) => TrySet(value, true);

        public string GetValueOrDefault(string defaultValue) => IsReadable ? (string)Slot.Value : defaultValue;
        public long GetMaxLength() => (long)Readable.Maximum;

        string IEnumParameter.GetValue() => (string)Readable.Value;
        public IEnumerable<string> GetAllValues() => Readable.Entries;
        public bool CanSetValue(string value) => IsWritable && Slot.Entries.Contains(value);
        public bool TrySetValue(string value) => TrySet(value, CanSetValue(value));

        /// <summary>
        /// Only UserSetSave exists; it refuses to save into the read-only Default user set.
        /// </summary>
        public bool TryExecute() => IsWritable && (string)_camera.Device.Slots["UserSetSelector"].Value != "Default";

        private bool TrySet(object value, bool accepted)
        {
            if (!IsWritable || !accepted)
                return false;
            Slot.Value = value;
            return true;
        }
    }
}
