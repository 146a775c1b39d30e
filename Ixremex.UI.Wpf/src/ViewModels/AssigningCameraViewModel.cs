/*
 * View model for a window where a newly plugged camera that is not yet assigned gets a preset, has
 * it written to the device, and is then saved as an assigned camera. Choosing a preset checks its
 * FPS, width and height against the camera's reported ranges, and the apply button is shown only
 * when all three fit. The apply command sends the preset and the current pixel type to the camera
 * service, re-reads the camera and, on success, records the applied preset and reveals the save
 * button. Saving builds the assigned camera from that applied preset, runs the reload and rescan
 * callbacks, and closes the window through the action given to SetWindowCloseAction.
 */
using LightInject;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using RecEngine.Engine.Abstractions.Camera.Settings;
using Ixremex.Application;
using Ixremex.Application.DTO.VideoDeviceManager;
using Ixremex.Application.Providers;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels;

public class AssigningCameraViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Null until SetWindowCloseAction is called, and Save invokes it after a successful
    /// assignment, so the window must set it before the save button can succeed.
    /// </summary>
    Action _closeWindow;
    private readonly ICameraService _cameraService;
    private string _validationMessage;
    private string _currentPixelType;
    private string _userDefinedName;
    private PresetEntity _selectedPreset;
    private bool _presetFpsIsInScope;
    private bool _presetFrameWidthIsInScope;
    private bool _presetFrameHeightIsInScope;
    private bool _presetAppliedToCamera;
    private Visibility _applySettingsVisibility;
    private Visibility _saveVisibility;
    private bool _useInChallenge;

    public ICommand Save { get; private set; }
    public ICommand ApplySettingsToCamera { get; private set; }

    /// <summary>
    /// Uses the device user id when it is non-empty, otherwise falls back to the model and serial,
    /// e.g. "Model (SerialNumber)".
    /// </summary>
    public string WindowTitle => !string.IsNullOrEmpty(UnassignedCamera.DeviceUserId.Value) ? UnassignedCamera.DeviceUserId.Value : $"{UnassignedCamera.Model} ({UnassignedCamera.SerialNumber})";
    public string Vendor => UnassignedCamera.Vendor;
    public string Model => UnassignedCamera.Model;
    public string SerialNumber => UnassignedCamera.SerialNumber;
    public string InterfaceType => UnassignedCamera.InterfaceType;


    /// <summary>
    /// AllowedPixelType maps every value that is not an 8-bit Bayer type to null, and the Where
    /// drops those, so "BayerRG8" is listed and "Mono8" is not.
    /// </summary>
    public IEnumerable<string> SupportedPixelTypes => UnassignedCamera.PixelType.AvailableValues
        .Select(AllowedPixelType)
        .Where(p => p != null);

    /// <summary>
    /// FPS is rounded to one decimal and replaced by a notice when the read did not return Success;
    /// the width and height ranges have no such check.
    /// </summary>
    public string FpsScope => UnassignedCamera.Fps.Result != PropertyGetResult.Success ? "Setting read issue occured" : $"{Math.Round(UnassignedCamera.Fps.MinValue, 1)} - {Math.Round(UnassignedCamera.Fps.MaxValue, 1)} [FPS]";
    public string FrameWidthScope => $"{UnassignedCamera.FrameWidth.MinValue} - {UnassignedCamera.FrameWidth.MaxValue} [px]";
    public string FrameHeightScope => $"{UnassignedCamera.FrameHeight.MinValue} - {UnassignedCamera.FrameHeight.MaxValue} [px]";


    /// <summary>
    /// These read through UnassignedCamera, so the view only sees new values when the apply command
    /// replaces that instance and raises PropertyChanged for each of them.
    /// </summary>
    public string CurrentFps => $"{Math.Round(UnassignedCamera.Fps.Value, 1)} [FPS]";
    public string CurrentFrameWidth => $"{UnassignedCamera.FrameWidth.Value} [px]";
    public string CurrentFrameHeight => $"{UnassignedCamera.FrameHeight.Value} [px]";

    public IReadOnlyCollection<PresetEntity> Presets { get; private set; }
    /// <summary>
    /// Set only after an apply succeeds and the camera is re-read; Save reads its fields, and the
    /// save button stays hidden until that point.
    /// </summary>
    public PresetEntity AppliedPreset { get; private set; }

    public string ValidationMessage
    {
        get => _validationMessage;
        set
        {
            _validationMessage = value;
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }

    public string CurrentPixelType
    {
        get => _currentPixelType;
        set
        {
            _currentPixelType = value;
            OnPropertyChanged(nameof(CurrentPixelType));
        }
    }

    public string UserDefinedName
    {
        get => _userDefinedName;
        set
        {
            _userDefinedName = value;
            OnPropertyChanged(nameof(UserDefinedName));
        }
    }

    public PresetEntity SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            _selectedPreset = value;
            OnPropertyChanged(nameof(SelectedPreset));
            // Each range check is inclusive at both ends: with an FPS range of 1–60, a preset of
            // 60 passes and 60.5 fails. A null preset sets all three flags to false and hides the
            // apply button.
            PresetFpsIsInScope = SelectedPreset != null && UnassignedCamera.Fps.MinValue <= SelectedPreset.Fps && SelectedPreset.Fps <= UnassignedCamera.Fps.MaxValue;
            PresetFrameWidthIsInScope = SelectedPreset != null && UnassignedCamera.FrameWidth.MinValue <= SelectedPreset.FrameWidth && SelectedPreset.FrameWidth <= UnassignedCamera.FrameWidth.MaxValue;
            PresetFrameHeightIsInScope = SelectedPreset != null && UnassignedCamera.FrameHeight.MinValue <= SelectedPreset.FrameHeight && SelectedPreset.FrameHeight <= UnassignedCamera.FrameHeight.MaxValue;
            if (SelectedPreset != null && PresetFpsIsInScope && PresetFrameWidthIsInScope && PresetFrameHeightIsInScope)
                ApplySettingsVisibility = Visibility.Visible;
            else
                ApplySettingsVisibility = Visibility.Hidden;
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
            // The save button's visibility follows this flag, so clearing it at the start of an
            // apply hides save until a new apply succeeds.
            if (_presetAppliedToCamera)
                SaveVisibility = Visibility.Visible;
            else
                SaveVisibility = Visibility.Hidden;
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
            // Unlike the other setters, this one raises no notification when the value does not
            // change.
            if (value == _useInChallenge)
                return;
            _useInChallenge = value;
            OnPropertyChanged(nameof(UseInChallenge));
        }
    }

    /// <summary>
    /// Replaced by a new instance after a successful apply, and every derived display property
    /// reads the current instance.
    /// </summary>
    public PluggedCamera UnassignedCamera { get; set; }

    public void SetWindowCloseAction(Action windowCloseAction)
    {
        _closeWindow = windowCloseAction;
    }

    public AssigningCameraViewModel(IServiceContainer services, PluggedCamera unassignedCamera,
        Action reloadAssignedCameraList, Func<Task> findUnassignedCameras)
    {
        // Only the camera service is resolved from the container; the two callbacks are used
        // solely after a successful save.
        _cameraService = services.GetInstance<ICameraService>();

        // Both buttons start hidden: apply appears once an in-range preset is selected, save once
        // a preset has been applied.
        ApplySettingsVisibility = Visibility.Hidden;
        SaveVisibility = Visibility.Hidden;

        Presets = PresetProvider.GetAll().ToList();
        UnassignedCamera = unassignedCamera;
        // A missing device user id gives an empty name rather than null.
        UserDefinedName = unassignedCamera.DeviceUserId?.Value ?? string.Empty;
        // Becomes null when the camera's current pixel type is not an 8-bit Bayer one.
        CurrentPixelType = AllowedPixelType(unassignedCamera.PixelType.Value);

        ApplySettingsToCamera = new AsyncCommand(async (_) =>
        {
            // The state is reset before awaiting: hiding the apply button keeps it from being
            // pressed again during the call, and clearing the applied flag hides save.
            ValidationMessage = "...Applying preset settings to the camera";
            PresetAppliedToCamera = false;
            ApplySettingsVisibility = Visibility.Hidden;

            // Task.Run moves the service call off the UI thread. All four properties are flagged
            // to be applied, and the preset width and height are cast to int for the property
            // types.
            var result = await Task.Run(async () => await _cameraService.ApplyAndPersistSettingsToCamera(SerialNumber, new CameraSettingsToApply(new FpsProperty(SelectedPreset.Fps), true,
                new FrameWidthProperty((int)SelectedPreset.FrameWidth), true,
                new FrameHeightProperty((int)SelectedPreset.FrameHeight), true,
                new PixelTypeProperty(CurrentPixelType), true)));

            // Only Success refreshes the camera. Failed and CameraConnectionFailed report a
            // failure, and any other result leaves the message set at the start.
            if(result == ApplySettingsToCameraResults.Success)
            {
                // The camera is re-read so the window shows the values the device reports after
                // applying, not the requested ones.
                var pluggedCamera = await Task.Run(async () => await _cameraService.GetCamera(SerialNumber));

                if (pluggedCamera is not null)
                {
                    // Identity fields are kept from the old instance, while the settings come from
                    // the fresh read.
                    UnassignedCamera = new PluggedCamera(UnassignedCamera.ConnectId, UnassignedCamera.InterfaceType,
                        UnassignedCamera.Model, UnassignedCamera.Vendor, UnassignedCamera.SerialNumber,
                        pluggedCamera.Fps, pluggedCamera.FrameWidth, pluggedCamera.FrameHeight, pluggedCamera.DeviceUserId,
                        pluggedCamera.PixelType);
                    // These computed properties raise nothing on their own, so they are raised
                    // here. CurrentPixelType is re-raised without its stored value changing.
                    OnPropertyChanged(nameof(CurrentFps));
                    OnPropertyChanged(nameof(CurrentFrameWidth));
                    OnPropertyChanged(nameof(CurrentFrameHeight));
                    OnPropertyChanged(nameof(CurrentPixelType));
                    ValidationMessage = "Preset applied successfully";
                    PresetAppliedToCamera = true;
                    // AppliedPreset raises no change notification, so nothing in the view updates
                    // from this assignment alone.
                    AppliedPreset = SelectedPreset;
                }
                else
                {
                    PresetAppliedToCamera = false;
                    ValidationMessage = "Failed to get info form the camera";
                }
            }
            if (result == ApplySettingsToCameraResults.Failed || result == ApplySettingsToCameraResults.CameraConnectionFailed)
            {
                ValidationMessage = "Failed to apply preset";
                PresetAppliedToCamera = false;
            }
            // The apply button is shown again whatever the outcome, so the user can retry or pick
            // another preset.
            ApplySettingsVisibility = Visibility.Visible;
        });
        Save = new AsyncCommand(async (_) =>
        {
            // The license limit is checked only when UseInChallenge is set; on refusal the method
            // returns, nothing is saved and the window stays open.
            if (UseInChallenge && !_cameraService.CheckCanBeSaveAsUseInChallengeCamera(SerialNumber))
            {
                ValidationMessage = "Use in challenge cameras limit your license includes has been reached";
                return;
            }

            // Starts from the default entity for this serial, then overwrites the identity fields
            // and the user's choices.
            var assignedCamera = IxremexAssignedCamera.CreateDefault(UnassignedCamera.SerialNumber);
            assignedCamera.Model = UnassignedCamera.Model;
            assignedCamera.Manufacturer = UnassignedCamera.Vendor;
            assignedCamera.InterfaceType = UnassignedCamera.InterfaceType;
            assignedCamera.UserDefinedName = UserDefinedName;
            assignedCamera.UseInChallenge = UseInChallenge;
            // The stored preset keeps the camera's min and max around the applied preset values,
            // and the pixel type together with the list of supported types.
            assignedCamera.Preset = new CameraPreset()
            {
                Name = AppliedPreset.Name,
                Fps = new FpsProperty(UnassignedCamera.Fps.MinValue, AppliedPreset.Fps, UnassignedCamera.Fps.MaxValue),
                FrameWidth = new FrameWidthProperty(UnassignedCamera.FrameWidth.MinValue, AppliedPreset.FrameWidth, UnassignedCamera.FrameWidth.MaxValue),
                FrameHeight = new FrameHeightProperty(UnassignedCamera.FrameHeight.MinValue, AppliedPreset.FrameHeight, UnassignedCamera.FrameHeight.MaxValue),
                PixelType = new PixelTypeProperty(CurrentPixelType, SupportedPixelTypes)
            };

            // On success the callbacks run and the window closes. The Task from
            // findUnassignedCameras is not awaited, so the close does not wait for the scan. On
            // failure only the message changes.
            if (await _cameraService.AssignNewCamera(assignedCamera))
            {
                ValidationMessage = "Camera assigned successfully";
                reloadAssignedCameraList();
                findUnassignedCameras();
                _closeWindow();
                return;
            }
            ValidationMessage = "Failed to assign the camera";
        });
    }

    /// <summary>
    /// Both substring checks are ordinal and case-sensitive, and "8" may appear anywhere in the
    /// name. Any value that fails either check maps to null.
    /// </summary>
    private static string AllowedPixelType(string pixelType)
        => pixelType.Contains("Bayer") && pixelType.Contains("8") ? pixelType : null;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the caller's name when none is passed, but the setters here all
    /// pass nameof explicitly.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
       => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Returns false and raises nothing when the default comparer finds the values equal. Otherwise
    /// it stores the value, raises the change and returns true.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
