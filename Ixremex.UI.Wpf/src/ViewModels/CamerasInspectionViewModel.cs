/*
 * Builds the camera inspection list. After a license check it fetches the assigned cameras on a
 * worker thread, replaces the card collection with one card per camera, and sets the title to a
 * connected/total count. StartMatch is allowed only when there is at least one camera and all of
 * them are connected; running it closes the view before invoking the start action. The constructor
 * starts one load without awaiting it, and ReloadCamerasToInspect runs the same method again. Both
 * share the title, the card collection and CanStartMatch.
 */
using RecEngine.Engine.Abstractions.Camera;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using LicenseManager = Ixremex.Application.License.LicenseManager;
using Ixremex.Application.Providers;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Controls.CamerasInspection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Ixremex.Application.DTO;

namespace Ixremex.UI.Wpf.ViewModels;

public class CamerasInspectionViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Starts false, so starting stays disabled until a load finds every camera connected.
    /// </summary>
    private bool _canStartMatch = false;
    public bool CanStartMatch
    {
        get { return _canStartMatch; }
        set
        {
            _canStartMatch = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This is the same text LoadCamerasToInspect sets before fetching, so the first load shows no
    /// change until it finishes.
    /// </summary>
    private string _windowTitle = "Cameras inspection (loading...)";

    public string WindowTitle
    {
        get
        {
            return _windowTitle;
        }
        set
        {
            _windowTitle = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Created once and then only cleared and refilled, so bindings keep the same collection
    /// instance.
    /// </summary>
    public ObservableCollection<CameraInspectionCardModel> InspectedCameras { get; }
    public ICommand ReloadCamerasToInspect { get; }
    public ICommand StartMatch { get; }

    private readonly Action _requestClose;

    private readonly ICameraService _cameraService;
    private CamerasInspectionViewModel()
    {
    }
    
    /// <summary>
    /// Either delegate may be null; the matching action is then skipped.
    /// </summary>
    public CamerasInspectionViewModel(ICameraService cameraService,
        Action onStartMatchAction,
        Action requestClose)
    {
        _requestClose = requestClose;
        InspectedCameras = new ObservableCollection<CameraInspectionCardModel>(Enumerable.Empty<CameraInspectionCardModel>());
        _cameraService = cameraService;
        ReloadCamerasToInspect = 
            new AsyncCommand(LoadCamerasToInspect);
        StartMatch =
            new RelayCommand(args =>
            {
                // Closes the view first and then runs the start action; without an action nothing
                // happens, not even the close.
                if (onStartMatchAction != null && onStartMatchAction.GetInvocationList().Length > 0)
                {
                    CloseView();
                    onStartMatchAction();
                }
            });

        // Not awaited: the constructor returns with an empty list and the loading title, and the
        // cards arrive when the fetch completes.
        LoadCamerasToInspect().ConfigureAwait(false);
    }

    private void CloseView()
    {
        if (_requestClose != null && _requestClose.GetInvocationList().Length > 0)
        {
            _requestClose();
        }
    }
    
    private async Task LoadCamerasToInspect(object arg = null)
    {
        // Only Expired, Invalid and NotFound stop here, and any other status goes on to
        // load. A stop keeps the previous card list and the previous CanStartMatch.
        var licenseStatus = LicenseManager.LoadLicense(CertProvider.GetPublicKey()).Item1;

        switch (licenseStatus)
        {
            case LicenseManager.LicenseStatus.Expired:
                WindowTitle = "License expired";
                return;
            case LicenseManager.LicenseStatus.Invalid:
                WindowTitle = "Invalid license";
                return;
            case LicenseManager.LicenseStatus.NotFound:
                WindowTitle = "License not found";
                return;
        }
        
        WindowTitle = "Cameras inspection (loading...)";
        // The fetch runs on the thread pool, and the outer await resumes on the caller's context,
        // so the collection below is changed there.
        var cameras = await Task.Run(async () => await _cameraService.GetAllCamerasForChallenge().ConfigureAwait(false));
 
        var camerasCount = cameras.Count;
        var connectedCamerasCount = cameras.Count(camera => camera.IsConnected);
        
        // Cleared only after the fetch, so the old cards stay visible while loading.
        InspectedCameras.Clear();

        foreach (IxremexAssignedCameraWithStatus camera in cameras)
        {
            var serialNumber = camera.Camera.SerialNumber;
            var userDefinedName = camera.Camera.UserDefinedName;
            var model = camera.Camera.Model;
            // The vendor is fixed text for every card and is not read from the camera.
            var vendor = "Basler";
            var interfaceType = camera.Camera.InterfaceType;

            var fps = camera.CurrentFps;
            var frameWidth = camera.CurrentFrameWidth;
            var frameHeight = camera.CurrentFrameHeight;
            var preset = camera.Camera.Preset;
            
            var cardModel = new CameraInspectionCardModel(
                connectId: serialNumber,
                userDefinedName: userDefinedName,
                interfaceType: interfaceType,
                model: model,
                vendor: vendor,
                cameraFps: fps,
                cameraFrameWidth: frameWidth,
                cameraFrameHeight: frameHeight,
                preset: preset,
                status: camera.ConnectionStatus,
                isConnected: camera.IsConnected
            );

            InspectedCameras.Add(cardModel);
        }

        // For example, 3 cameras with 2 connected gives "plugged: 2/3" and leaves CanStartMatch
        // false.
        WindowTitle = $"Cameras inspection (plugged: {connectedCamerasCount}/{camerasCount})";
        // With no assigned cameras there is nothing to record, so starting stays disabled.
        CanStartMatch = camerasCount > 0 && connectedCamerasCount == camerasCount;
    }
    
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Notifies only on an actual change by the default equality comparer; the properties in this
    /// class assign and notify unconditionally instead.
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
