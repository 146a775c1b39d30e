/*
 * Lists plugged-in cameras that are not yet assigned and lets the user start assigning each one.
 * The constructor gets the camera service from the container and starts a search in the
 * background. An in-progress flag ensures that only one search runs at a time. It also drives the
 * search button's visibility and the window title. Each camera found becomes a card with an error
 * text from its first failed property read and a command that opens the assignment dialog. That
 * dialog receives the reload callback set through SetReloadAssignedCameraList and this search, so
 * it can refresh both lists.
 */
using LightInject;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Views;
using Ixremex.Application.DTO.VideoDeviceManager;
using Ixremex.UI.Wpf.Controls.Cameras;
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
using RecEngine.Engine.Abstractions.Camera;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class CameraFinderViewModel : INotifyPropertyChanged
    {
        private Action _reloadAssignedCameraList;
        private readonly ICameraService _cameraService;
        private readonly IServiceContainer _services;

        private bool _findingCameraInProgress;

        /// <summary>
        /// Shows a searching message while a search runs, otherwise the card count; with three
        /// cards it reads "Unassigned cameras (3)".
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (FindingCameraInProgress)
                    return "Unassigned cameras (searching for plugged cameras...)";

                return $"Unassigned cameras ({FoundCameras.Count})";
            }
        }

        /// <summary>
        /// Hidden at start, so the search button appears only after the first search finishes.
        /// </summary>
        private Visibility _foundCamerasButtonVisibility = Visibility.Hidden;

        public Visibility FoundCamerasButtonVisibility
        {
            get { return _foundCamerasButtonVisibility; }
            set { _foundCamerasButtonVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The setter shows the button when no search is running and hides it during one. It
        /// re-notifies WindowTitle but raises no event for the flag itself.
        /// </summary>
        public bool FindingCameraInProgress
        {
            get => _findingCameraInProgress;
            set
            {
                _findingCameraInProgress = value;

                if(FindingCameraInProgress)
                    FoundCamerasButtonVisibility = Visibility.Hidden;
                else
                    FoundCamerasButtonVisibility = Visibility.Visible;

                OnPropertyChanged(nameof(WindowTitle));
            }
        }


        private ObservableCollection<FoundCameraCardModel> _foundCameras;

        public ObservableCollection<FoundCameraCardModel> FoundCameras
        {
            get { return _foundCameras; }
            set { _foundCameras = value; OnPropertyChanged(); }
        }


        public ICommand FindCamerasClicked { get; set; }

        public CameraFinderViewModel(IServiceContainer services)
        {
            _services = services;
            _cameraService = _services.GetInstance<ICameraService>();

            // Both the button and the constructor start the search with Task.Run, so it does not
            // run on the calling thread. The constructor returns without waiting for the result.
            FindCamerasClicked = new RelayCommand(_ => Task.Run(async () => await FindUnassignedCameras()));
            Task.Run(async () => await FindUnassignedCameras());
        }

        /// <summary>
        /// Checks fps, width, height and pixel type in that order, and the first result that is not
        /// Success picks the message. If fps succeeds but width is NotSupported, the text is
        /// "Unsupported camera model". An empty string means every read succeeded.
        /// </summary>
        private string GetErrorMessage(FpsProperty fps, FrameWidthProperty frameWidth, FrameHeightProperty frameHeight, PixelTypeProperty pixelType)
        {
            if(fps.Result != PropertyGetResult.Success)
                return GetError(fps.Result);

            if (frameWidth.Result != PropertyGetResult.Success)
                return GetError(frameWidth.Result);

            if (frameHeight.Result != PropertyGetResult.Success)
                return GetError(frameHeight.Result);

            if (pixelType.Result != PropertyGetResult.Success)
                return GetError(pixelType.Result);

            return string.Empty;
        }

        /// <summary>
        /// Any result other than the three named ones falls to the generic message.
        /// </summary>
        private string GetError(PropertyGetResult result) 
        {
            switch(result)
            {
                case PropertyGetResult.Success: return string.Empty;
                case PropertyGetResult.Failed: return "Connection failed - try to reconnect camera";
                case PropertyGetResult.NotSupported: return "Unsupported camera model";
                default: return "Error occured";
            }
        }

        private async Task FindUnassignedCameras()
        {
            // A call made while a search runs returns at once and starts no second search.
            if (FindingCameraInProgress)
            {
                return;
            }

            FindingCameraInProgress = true;
            // The flag is cleared even when the search throws, so a later search can run.
            try
            {
                // The list is emptied before the service call, so the view shows no stale cards
                // while searching.
                FoundCameras = new ObservableCollection<FoundCameraCardModel>(Enumerable.Empty<FoundCameraCardModel>());
                IReadOnlyCollection<PluggedCamera> unassignedCameras = await _cameraService.GetUnassignedPluggedCameras();

                List<FoundCameraCardModel> list = new List<FoundCameraCardModel>();
                foreach (PluggedCamera unassignedCamera in unassignedCameras)
                {
                    // Each card's command captures its own camera, since a foreach variable is new
                    // on every pass, so clicking a card opens the dialog for that camera.
                    list.Add(new FoundCameraCardModel(unassignedCamera.DeviceUserId.Value, unassignedCamera.Model, unassignedCamera.Vendor,unassignedCamera.Vendor, unassignedCamera.SerialNumber, unassignedCamera.InterfaceType,
                        new RelayCommand(_ => OpenAssignCameraToIxremexDialog(unassignedCamera)), GetErrorMessage(unassignedCamera.Fps, unassignedCamera.FrameWidth, unassignedCamera.FrameHeight, unassignedCamera.PixelType)));
                }
                // Replacing the whole collection raises one notification instead of one per added
                // card.
                FoundCameras = new ObservableCollection<FoundCameraCardModel>(list);
            }
            finally
            {
                FindingCameraInProgress = false;
            }
        }

        private void OpenAssignCameraToIxremexDialog(PluggedCamera unassignedCamera)
        {
            // The dialog gets the reload callback as stored at click time and this search method
            // for refreshing. ShowDialog blocks until the dialog is closed.
            AssigningCamera assigningCameraToIxremexDialog = new AssigningCamera(new AssigningCameraViewModel(_services, unassignedCamera, _reloadAssignedCameraList, FindUnassignedCameras));
            assigningCameraToIxremexDialog.ShowDialog();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Only dialogs opened after this call receive the new callback.
        /// </summary>
        public void SetReloadAssignedCameraList(Action reloadAssignedCameraList)
        {
            _reloadAssignedCameraList = reloadAssignedCameraList;
        }
    }
}
