/*
 * Loads a camera's gain, exposure time and light source preset from its settings accessor into
 * bindable properties, and picks the rotation option that matches the stored rotation degrees. The
 * constructor calls LoadSettings once. The Save command then writes the three device values,
 * stores the rotation and reports it through the ImageRotationChanged callback. Each device
 * property has its own validation message, which is cleared on a successful read. A failed write
 * reloads everything from the device and the store, so the view shows the current device values.
 */
using LightInject;
using RecEngine.Engine.Abstractions.Camera;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Features.ImageRotation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels
{
    /// <summary>
    /// Edits one camera. Exposure, gain and light source preset are read from and written to the
    /// device through SettingsAccessor. Rotation is kept in IxremexCameraStore under the camera Id as a
    /// string.
    /// </summary>
    public class CameraSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the device settings and of the Id used as the store key; set only by the
        /// public constructor.
        /// </summary>
        private readonly IRecEngineCamera _camera;

        /// <summary>
        /// Falls back to an empty name when _camera is null, as after the private parameterless
        /// constructor.
        /// </summary>
        public string WindowTitle => $"Settings for: {_camera?.Name ?? string.Empty}";

        /// <summary>
        /// Written only in LoadSettings, and unlike ExposureValue it raises no PropertyChanged.
        /// </summary>
        public Double ExposureMin { get; set; }

        /// <summary>
        /// Holds the device maximum after LoadSettings caps it at 10 000.
        /// </summary>
        public Double ExposureMax { get; set; }

        private double _exposureValue;
        public Double ExposureValue
        {
            get { return _exposureValue; }
            set
            {
                _exposureValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Empty after a successful read; otherwise an error text that stays until a later
        /// LoadSettings reads exposure successfully.
        /// </summary>
        private string _exposureTimeValidationMessage;
        public string ExposureTimeValidationMessage
        {
            get => _exposureTimeValidationMessage;
            set
            {
                _exposureTimeValidationMessage = value;
                OnPropertyChanged();
            }
        }

        public Double GainMin { get; set; }

        public Double GainMax { get; set; }

        private Double _gainValue;
        public Double GainValue
        {
            get { return _gainValue; }
            set
            {
                _gainValue = value;
                OnPropertyChanged();
            }
        }

        private string _gainValidationMessage;
        public string GainValidationMessage
        {
            get => _gainValidationMessage;
            set
            {
                _gainValidationMessage = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Sent back unchanged on save, and still null if the preset has never been read
        /// successfully.
        /// </summary>
        private string _selectedLightSourcePreset;
        public string SelectedLightSourcePreset
        {
            get { return _selectedLightSourcePreset; }
            set
            {
                _selectedLightSourcePreset = value;
                OnPropertyChanged();
            }
        }

        private IEnumerable<string> _lightSourcePresets;
        public IEnumerable<string> LightSourcePresets
        {
            get { return _lightSourcePresets; }
            set
            {
                _lightSourcePresets = value;
                OnPropertyChanged();
            }
        }

        private string _lightSourcePresetValidationMessage;
        public string LightSourcePresetValidationMessage
        {
            get => _lightSourcePresetValidationMessage;
            set
            {
                _lightSourcePresetValidationMessage = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// LoadSettings chooses this from ImageRotationOptions by matching RotationDegrees, and
        /// SaveSettings reads its RotationDegrees without a null check.
        /// </summary>
        private ImageRotationOption _currentImageRotationOption;
        public ImageRotationOption CurrentImageRotationOption
        {
            get { return _currentImageRotationOption; }
            set
            {
                _currentImageRotationOption = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ImageRotationOption> ImageRotationOptions => ImageRotation.GetImageRotationOptions;


        public ICommand Save { get; }

        private string _savingValidationMessage;
        public string SavingValidationMessage
        {
            get => _savingValidationMessage;
            set
            {
                _savingValidationMessage = value;
                OnPropertyChanged();
            }
        }

        private CameraSettingsViewModel()
        {
        }

        /// <summary>
        /// Called after every save with the rotation degrees, whether or not the device writes
        /// failed; it may be null.
        /// </summary>
        public Action<ushort> ImageRotationChanged { get; }

        /// <summary>
        /// Each device property is read on its own. A failed read sets only that property's message
        /// and leaves its previous values in place, so a reload after a failed save keeps what the
        /// view last showed for that property.
        /// </summary>
        private void LoadSettings()
        {
            var accessor = _camera.SettingsAccessor;
            var gainInfo = accessor.GetGain();
            if (gainInfo.Result == RecEngine.Engine.Abstractions.Camera.Settings.PropertyGetResult.Success)
            {
                GainMin = gainInfo.MinValue;
                GainValue = gainInfo.Value;
                GainMax = gainInfo.MaxValue;
                GainValidationMessage = String.Empty;
            }
            else
            {
                GainValidationMessage = "Gain property is unavailable or connection error occured.";
            }

            var exposureTimeInfo = accessor.GetExposureTime();
            if (exposureTimeInfo.Result == RecEngine.Engine.Abstractions.Camera.Settings.PropertyGetResult.Success)
            {
                ExposureMin = exposureTimeInfo.MinValue;
                ExposureValue = exposureTimeInfo.Value;
                // Only the upper bound is capped: a device maximum of 25 000 becomes 10 000, while
                // 8 000 stays 8 000. ExposureValue is taken unchanged.
                ExposureMax = exposureTimeInfo.MaxValue > 10_000 ? 10_000 : exposureTimeInfo.MaxValue;
                ExposureTimeValidationMessage = String.Empty;
            }
            else
            {
                ExposureTimeValidationMessage = "Exposure Time property is unavailable or connection error occured.";
            }

            var lightSourcePresetInfo = accessor.GetLightSourcePreset();
            if (lightSourcePresetInfo.Result == RecEngine.Engine.Abstractions.Camera.Settings.PropertyGetResult.Success)
            {
                SelectedLightSourcePreset = lightSourcePresetInfo.Value;
                LightSourcePresets = lightSourcePresetInfo.AvailableValues;
                LightSourcePresetValidationMessage = String.Empty;
            }
            else
            {
                LightSourcePresetValidationMessage = "Light Source Preset property is unavailable or connection error occured.";
            }

            var cameraSettings = IxremexCameraStore.GetBySerialNumber(_camera.Id.ToString());
            // First throws InvalidOperationException when no option has the stored degrees, so the
            // store must hold one of the listed rotations.
            CurrentImageRotationOption = ImageRotationOptions.First(p => p.RotationDegrees == cameraSettings.ImageTransforms.RotationDegrees);
        }

        /// <summary>
        /// Each device property is written separately and failures are counted, so one failure does
        /// not stop the other writes.
        /// </summary>
        private void SaveSettings()
        {
            var accessor = _camera.SettingsAccessor;
            var saveErrors = 0;

            // Min and max are passed as 0; only the current ExposureValue comes from the view.
            if (accessor.SetExposureTime(new RecEngine.Engine.Abstractions.Camera.Settings.Properties.ExposureTimeProperty(0, ExposureValue, 0)) == RecEngine.Engine.Abstractions.Camera.Settings.PropertySetResult.Failed)
            {
                saveErrors += 1;
            }
            if (accessor.SetGain(new RecEngine.Engine.Abstractions.Camera.Settings.Properties.GainProperty(0, GainValue, 0)) == RecEngine.Engine.Abstractions.Camera.Settings.PropertySetResult.Failed)
            {
                saveErrors += 1;
            }
            if (accessor.SetLightSourcePreset(new RecEngine.Engine.Abstractions.Camera.Settings.Properties.LightSourcePresetProperty(SelectedLightSourcePreset, null)) == RecEngine.Engine.Abstractions.Camera.Settings.PropertySetResult.Failed)
            {
                saveErrors += 1;
            }

            // The rotation goes to the store and to the callback regardless of saveErrors.
            var cameraSettings = IxremexCameraStore.GetBySerialNumber(_camera.Id.ToString());
            cameraSettings.ImageTransforms.RotationDegrees = CurrentImageRotationOption.RotationDegrees;
            IxremexCameraStore.AddOrUpdate(_camera.Id.ToString(), cameraSettings);
            ImageRotationChanged?.Invoke(CurrentImageRotationOption.RotationDegrees);

            // Any failure reloads from the device, replacing the edited gain, exposure and preset
            // with what the device reports; the reloaded rotation is the one just stored.
            if (saveErrors > 0)
            {
                SavingValidationMessage = "Saving error occured";
                LoadSettings();
            }
            else
            {
                SavingValidationMessage = "Settings saved";
            }
        }

        /// <summary>
        /// LoadSettings runs before the callback and the command are set, which works because it
        /// uses neither.
        /// </summary>
        public CameraSettingsViewModel(IRecEngineCamera camera, Action<ushort> imageRotationChanged)
        {
            _camera = camera;
            LoadSettings();

            ImageRotationChanged = imageRotationChanged;
            // The command runs SaveSettings synchronously on the invoking thread and ignores its
            // argument.
            Save = new RelayCommand( args => { SaveSettings(); });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies only when the default equality comparer finds a difference, and
        /// returns whether it changed; the properties above assign directly and notify on every
        /// set.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

    }
}
