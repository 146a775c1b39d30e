/*
 * Lets the user pick a stored preset and push its FPS, frame size and pixel type to one assigned
 * camera, showing the camera's details, allowed ranges and current values. Choosing a preset
 * checks each value against the camera's limits, and only then is the apply button shown. Applying
 * calls the camera service off the UI thread, then rebuilds the camera's preset from the camera's
 * limits and the preset's values, persists the camera and reloads the caller's list. The display
 * properties read IxremexAssignedCamera.Preset on every get, so they refresh only when
 * PropertyChanged is raised for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using Ixremex.Application.Providers;
using Ixremex.Infrastructure.DAL.Entities;
using LightInject;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Abstraction;
using RecEngine.Engine.Abstractions.Camera.Settings;

namespace Ixremex.UI.Wpf.ViewModels;

public class ManageCameraViewModel : INotifyPropertyChanged
{
    public ICommand? ApplySettingsToCamera { get; private set; }
    private Action? _closeWindow;
    private readonly ICameraService _cameraService;
    private string? _validationMessage;
    private string? _currentPixelType;
    private PresetEntity? _selectedPreset;
    private bool _presetFpsIsInScope;
    private bool _presetFrameWidthIsInScope;
    private bool _presetFrameHeightIsInScope;
    private bool _presetAppliedToCamera;
    private Visibility _applySettingsVisibility;
    private Visibility _saveVisibility;
    private bool _useInChallenge;


    public string WindowTitle => "Manage camera: " + IxremexAssignedCamera.UserDefinedName;
    public string Vendor => IxremexAssignedCamera.Manufacturer;
    public string Model => IxremexAssignedCamera.Model;
    public string? SerialNumber => IxremexAssignedCamera.SerialNumber;
    public string InterfaceType => IxremexAssignedCamera.InterfaceType;

    /// <summary>
    /// AllowedPixelType maps rejected names to null and the Where drops them, so BayerRG8 stays
    /// while Mono8 and BayerRG12 are removed.
    /// </summary>
    public IEnumerable<string> SupportedPixelTypes => IxremexAssignedCamera.Preset.PixelType.AvailableValues.Select(AllowedPixelType).Where(p => p != null);

    public string FpsScope
    {
        // Unlike the width and height scopes, this checks the read result first and shows a
        // message instead of numbers when the range could not be read. Bounds are rounded to one
        // decimal, so a range of 1.24 to 30.06 shows as "1.2 - 30.1 [FPS]".
        get
        {
            var fpsProperty = IxremexAssignedCamera.Preset.Fps;
            if (fpsProperty.Result != PropertyGetResult.Success)
            {
                return "Setting read issue occured";
            }

            return $"{Math.Round(fpsProperty.MinValue, 1)} - {Math.Round(fpsProperty.MaxValue, 1)} [FPS]";
        }
    }

    public string FrameWidthScope => $"{IxremexAssignedCamera.Preset.FrameWidth.MinValue} - {IxremexAssignedCamera.Preset.FrameWidth.MaxValue} [px]";
    public string FrameHeightScope => $"{IxremexAssignedCamera.Preset.FrameHeight.MinValue} - {IxremexAssignedCamera.Preset.FrameHeight.MaxValue} [px]";

    public string CurrentFps => $"{Math.Round(IxremexAssignedCamera.Preset.Fps.Value, 1)} [FPS]";
    public string CurrentFrameWidth => $"{IxremexAssignedCamera.Preset.FrameWidth.Value} [px]";
    public string CurrentFrameHeight => $"{IxremexAssignedCamera.Preset.FrameHeight.Value} [px]";

    public IReadOnlyCollection<PresetEntity> Presets { get; private set; }
    public PresetEntity? AppliedPreset { get; private set; }

    public string? ValidationMessage
    {
        get => _validationMessage;
        set
        {
            _validationMessage = value;
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }

    public string? CurrentPixelType
    {
        get => _currentPixelType;
        set
        {
            _currentPixelType = value;
            OnPropertyChanged(nameof(CurrentPixelType));
        }
    }

    public PresetEntity? SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            _selectedPreset = value;
            OnPropertyChanged(nameof(SelectedPreset));
            // Each check is inclusive at both ends against the camera's reported limits. With a
            // camera range of 1 to 60 FPS, a 60 FPS preset passes and a 75 FPS preset fails. A
            // null preset sets all three flags to false.
            PresetFpsIsInScope = SelectedPreset != null && IxremexAssignedCamera.Preset.Fps.MinValue <= SelectedPreset.Fps && SelectedPreset.Fps <= IxremexAssignedCamera.Preset.Fps.MaxValue;
            PresetFrameWidthIsInScope = SelectedPreset != null && IxremexAssignedCamera.Preset.FrameWidth.MinValue <= SelectedPreset.FrameWidth && SelectedPreset.FrameWidth <= IxremexAssignedCamera.Preset.FrameWidth.MaxValue;
            PresetFrameHeightIsInScope = SelectedPreset != null && IxremexAssignedCamera.Preset.FrameHeight.MinValue <= SelectedPreset.FrameHeight && SelectedPreset.FrameHeight <= IxremexAssignedCamera.Preset.FrameHeight.MaxValue;

            // The apply button appears only when all three values fit, so a preset outside the
            // camera's limits cannot be applied from the button.
            if (SelectedPreset != null && PresetFpsIsInScope && PresetFrameWidthIsInScope && PresetFrameHeightIsInScope)
            {
                ApplySettingsVisibility = Visibility.Visible;
            }
            else
            {
                ApplySettingsVisibility = Visibility.Hidden;
            }
        }
    }

    public bool PresetFpsIsInScope
    {
        get => _presetFpsIsInScope;
        set
        {
            _presetFpsIsInScope = value;
            OnPropertyChanged(nameof(PresetFpsIsInScope));
        }
    }

    public bool PresetFrameWidthIsInScope
    {
        get => _presetFrameWidthIsInScope;
        set
        {
            _presetFrameWidthIsInScope = value;
            OnPropertyChanged(nameof(PresetFrameWidthIsInScope));
        }
    }

    public bool PresetFrameHeightIsInScope
    {
        get => _presetFrameHeightIsInScope;
        set
        {
            _presetFrameHeightIsInScope = value;
            OnPropertyChanged(nameof(PresetFrameHeightIsInScope));
        }
    }

    public bool PresetAppliedToCamera
    {
        get => _presetAppliedToCamera;
        set
        {
            _presetAppliedToCamera = value;
            OnPropertyChanged(nameof(PresetAppliedToCamera));
            // Save button visibility follows this flag: it shows only after a successful apply and
            // persist, and hides again when a new apply starts or fails.
            if (_presetAppliedToCamera)
            {
                SaveVisibility = Visibility.Visible;
            }
            else
            {
                SaveVisibility = Visibility.Hidden;
            }
        }
    }

    public Visibility ApplySettingsVisibility
    {
        get => _applySettingsVisibility;
        set
        {
            _applySettingsVisibility = value;
            OnPropertyChanged(nameof(ApplySettingsVisibility));
        }
    }

    public Visibility SaveVisibility
    {
        get => _saveVisibility;
        set
        {
            _saveVisibility = value;
            OnPropertyChanged(nameof(SaveVisibility));
        }
    }

    public bool UseInChallenge
    {
        get => _useInChallenge;
        set
        {
            // Copied from the camera in the constructor; the apply command never writes it back.
            if (value == _useInChallenge) return;
            _useInChallenge = value;
            OnPropertyChanged();
        }
    }

    public IxremexAssignedCamera? IxremexAssignedCamera { get; set; }

    public void SetWindowCloseAction(Action windowCloseAction)
    {
        _closeWindow = windowCloseAction;
    }

    public ManageCameraViewModel(IServiceContainer services, IxremexAssignedCamera ixremexAssignedCamera, Action reloadAssignedCameraList)
    {
        _cameraService = services.GetInstance<ICameraService>();
        ApplySettingsVisibility = Visibility.Hidden;
        SaveVisibility = Visibility.Hidden;
        // Presets are read once here and copied into a list, so presets added later appear only in
        // a newly created view model.
        Presets = PresetProvider.GetAll().ToList();

        IxremexAssignedCamera = ixremexAssignedCamera;
        // Becomes null when the camera's current pixel type is not an 8-bit Bayer name, because
        // AllowedPixelType rejects it.
        CurrentPixelType = AllowedPixelType(ixremexAssignedCamera.Preset.PixelType.Value);
        UseInChallenge = ixremexAssignedCamera.UseInChallenge;

        AppliedPreset = null;

        ApplySettingsToCamera = new AsyncCommand(async _ =>
        {
            // While the command runs, the apply button is hidden and PresetAppliedToCamera is
            // cleared, so a second apply cannot start from the button. The button is shown again
            // at the end whatever the result.
            ValidationMessage = "...Applying preset settings to the camera";
            PresetAppliedToCamera = false;
            ApplySettingsVisibility = Visibility.Hidden;
            // Task.Run keeps the UI thread free while the camera is configured. All four
            // properties are sent with their flag set to true, taking the selected preset's values
            // and the chosen pixel type.
            var resultStatus = await Task.Run(() => _cameraService.ApplyAndPersistSettingsToCamera(SerialNumber, new CameraSettingsToApply(
                new FpsProperty(SelectedPreset.Fps), true,
                new FrameWidthProperty(SelectedPreset.FrameWidth), true,
                new FrameHeightProperty(SelectedPreset.FrameHeight), true,
                new PixelTypeProperty(CurrentPixelType), true)));

            if (resultStatus == ApplySettingsToCameraResults.Success)
            {
                AppliedPreset = SelectedPreset;
                // The new preset keeps the camera's own min and max limits and takes only the
                // values from the applied preset, so the scope strings stay the same while the
                // current values change.
                ixremexAssignedCamera.Preset = new CameraPreset
                {
                    Name = AppliedPreset.Name,
                    Fps = new FpsProperty(IxremexAssignedCamera.Preset.Fps.MinValue, AppliedPreset.Fps, IxremexAssignedCamera.Preset.Fps.MaxValue),
                    FrameWidth = new FrameWidthProperty(IxremexAssignedCamera.Preset.FrameWidth.MinValue, AppliedPreset.FrameWidth, IxremexAssignedCamera.Preset.FrameWidth.MaxValue),
                    FrameHeight = new FrameHeightProperty(IxremexAssignedCamera.Preset.FrameHeight.MinValue, AppliedPreset.FrameHeight, IxremexAssignedCamera.Preset.FrameHeight.MaxValue),
                    PixelType = new PixelTypeProperty(CurrentPixelType, SupportedPixelTypes)
                };
                IxremexAssignedCamera.Preset.Fps = new FpsProperty(IxremexAssignedCamera.Preset.Fps.MinValue, AppliedPreset.Fps, IxremexAssignedCamera.Preset.Fps.MaxValue);
                IxremexAssignedCamera.Preset.FrameWidth = new FrameWidthProperty(IxremexAssignedCamera.Preset.FrameWidth.MinValue, AppliedPreset.FrameWidth, IxremexAssignedCamera.Preset.FrameWidth.MaxValue);
                IxremexAssignedCamera.Preset.FrameHeight = new FrameHeightProperty(IxremexAssignedCamera.Preset.FrameHeight.MinValue, AppliedPreset.FrameHeight, IxremexAssignedCamera.Preset.FrameHeight.MaxValue);

                IxremexAssignedCamera.Preset.PixelType = new PixelTypeProperty(CurrentPixelType, SupportedPixelTypes);
                // The Current* getters read the replaced preset, so these notifications are what
                // make the view show the new values.
                OnPropertyChanged(nameof(CurrentFps));
                OnPropertyChanged(nameof(CurrentFrameWidth));
                OnPropertyChanged(nameof(CurrentFrameHeight));
                OnPropertyChanged(nameof(CurrentPixelType));

                // The camera is persisted only after the device accepted the settings. Only if
                // that also succeeds does the save button appear and the caller's list reload;
                // otherwise the message keeps its applying text.
                if (await _cameraService.AssignNewCamera(ixremexAssignedCamera))
                {
                    ValidationMessage = "Preset applied successfully";
                    PresetAppliedToCamera = true;
                    reloadAssignedCameraList();
                }
            }

            // Any other result value leaves ValidationMessage and PresetAppliedToCamera as they
            // were set at the start.
            if (resultStatus == ApplySettingsToCameraResults.Failed ||
                resultStatus == ApplySettingsToCameraResults.CameraConnectionFailed)
            {
                ValidationMessage = "Failed to apply preset";
                PresetAppliedToCamera = false;
            }

            ApplySettingsVisibility = Visibility.Visible;
        }, null);
    }

    private static string? AllowedPixelType(string pixelType)
    {
        // Accepts a name only when it contains both "Bayer" and "8" anywhere in the string, and
        // returns null otherwise. A null pixelType throws, because Contains is called on it.
        return (pixelType.Contains("Bayer") && pixelType.Contains("8")) ? pixelType : null;
    }

    // Event for property change notifications
    public event PropertyChangedEventHandler? PropertyChanged;

    // Method to notify that a property has changed
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Helper method to set a property and notify if the value has changed
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
