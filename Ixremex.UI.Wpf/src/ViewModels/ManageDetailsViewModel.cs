/*
 * Edits a camera's user-defined name and its use-in-challenge flag, then saves them through the
 * camera service. Save checks the license limit when the flag is on, rejects a blank name, writes
 * both values onto the camera object passed in and persists it. On success it reloads the caller's
 * list and closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LightInject;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels;

public class ManageDetailsViewModel : INotifyPropertyChanged
{
    public ICommand Save { get; }
    private Action? _closeWindow;
    private readonly ICameraService _cameraService;
    private readonly IxremexAssignedCamera _ixremexAssignedCamera;
    private readonly Action _reloadCamerasList;
    public string WindowTitle => "Settings of: " + _ixremexAssignedCamera.UserDefinedName;
    private bool _useInChallenge;
    private string? _validationMessage;
    private string? _userDefinedName;

    public bool UseInChallenge
    {
        get => _useInChallenge;
        set
        {
            if (value == _useInChallenge) return;
            _useInChallenge = value;
            OnPropertyChanged();
        }
    }

    public string? ValidationMessage
    {
        get => _validationMessage;
        set
        {
            // Equal values return early, so setting the same message twice raises no second
            // notification.
            if (value == _validationMessage) return;
            _validationMessage = value;
            OnPropertyChanged();
        }
    }

    public string? UserDefinedName
    {
        get => _userDefinedName;
        set
        {
            if (value == _userDefinedName) return;
            _userDefinedName = value;
            OnPropertyChanged();
        }
    }

    public ManageDetailsViewModel(IServiceContainer services, IxremexAssignedCamera ixremexAssignedCamera, Action reloadCamerasList)
    {
        _cameraService = services.GetInstance<ICameraService>();
        _ixremexAssignedCamera = ixremexAssignedCamera;
        _reloadCamerasList = reloadCamerasList;
        UserDefinedName = _ixremexAssignedCamera.UserDefinedName;
        UseInChallenge = _ixremexAssignedCamera.UseInChallenge;
        Save = new AsyncCommand(async _ =>
        {
            // The license check runs before the name check and only when the flag is on. A blank
            // name with the flag off gets the name message; with the flag on and the limit
            // reached, the license message wins.
            if (UseInChallenge)
            {
                if (!_cameraService.CheckCanBeSaveAsUseInChallengeCamera(ixremexAssignedCamera.SerialNumber))
                {
                    ValidationMessage = "Use in challenge cameras limit your license includes has been reached";
                    return;
                }
            }

            // Rejects null, empty and whitespace-only names such as "   ".
            if (string.IsNullOrWhiteSpace(UserDefinedName))
            {
                ValidationMessage = "Camera name cannot be empty";
                return;
            }

            // The values are written onto the shared camera object before it is persisted, so if
            // AssignNewCamera returns false the object still holds the new name and flag.
            ixremexAssignedCamera.UserDefinedName = UserDefinedName;
            ixremexAssignedCamera.UseInChallenge = UseInChallenge;
            if (await _cameraService.AssignNewCamera(ixremexAssignedCamera))
            {
                ValidationMessage = "Save successfully";
                reloadCamerasList();
                // _closeWindow is set only by SetWindowCloseAction, so that method must be called
                // before a save succeeds.
                _closeWindow();
            }
            else
            {
                ValidationMessage = "Failed to save";
            }
        }, null);
    }

    public void SetWindowCloseAction(Action close)
    {
        _closeWindow = close;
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
