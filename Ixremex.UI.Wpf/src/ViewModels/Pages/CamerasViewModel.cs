/*
 * Builds the camera page's list of licensed cameras and its title from the camera service resolved
 * out of the service container. LoadCameras is the single refresh path: it queries the service,
 * turns each camera into a card model, rewrites WindowTitle with the counts and swaps in a new
 * LicensedCameras collection. The constructor runs it once, and the same method is handed to every
 * card and to the camera finder dialog, so they can rebuild the page after they change camera
 * data.
 */
using LightInject;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Controls.Cameras;
using Ixremex.UI.Wpf.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Pages
{
    public class CamerasViewModel : INotifyPropertyChanged
    {

        private readonly IServiceContainer _services;
        /// <summary>
        /// Resolved once in the constructor and reused by every LoadCameras call, so it must be
        /// assigned before LoadCameras first runs.
        /// </summary>
        private readonly ICameraService _cameraService;

        private string _windowTitle;
        private ObservableCollection<LicensedCameraCardModel> _licensedCameras;
        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                // The same title string raises no PropertyChanged; a changed title raises it under
                // the name WindowTitle.
                if (value == _windowTitle) return;
                _windowTitle = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<LicensedCameraCardModel> LicensedCameras
        {
            get => _licensedCameras;
            set
            {
                // No equality check here: each LoadCameras assigns a new collection and every
                // assignment notifies, so the bound list is replaced rather than edited item by
                // item.
                _licensedCameras = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenCameraFinder { get; }

        public CamerasViewModel(IServiceContainer services)
        {
            _services = services;
            _cameraService = _services.GetInstance<ICameraService>();
            WindowTitle = "Cameras";

            // Each execution builds a new finder view model from the same container and shows the
            // finder modally, passing LoadCameras so the finder can refresh this page.
            OpenCameraFinder = new RelayCommand(args =>
            {
                var cameraFinder = new CameraFinder(new CameraFinderViewModel(services), LoadCameras);
                cameraFinder.ShowDialog();
            });

            // Runs last so that _cameraService is already set; it replaces the placeholder title
            // "Cameras" with the count title.
            LoadCameras();
        }

        private void LoadCameras()
        {
            // Challenge cameras come first (true sorts after false, so descending puts true on
            // top), then names ascend; cameras A(false), B(true), C(true) come out as B, C, A.
            var cameraCards = _cameraService.GetIxremexAssignedCameras()
                .OrderByDescending(camera => camera.UseInChallenge)
                .ThenBy(camera => camera.UserDefinedName)
                .Select(camera =>
                {
                    var cameraName = camera.UserDefinedName;
                    var useInChallenge = camera.UseInChallenge;
                    // Each camera needs a non-null Preset, or this projection throws and the page
                    // keeps its previous list.
                    var presetName = camera.Preset.Name;

                    var model = camera.Model;
                    var manufacturer = camera.Manufacturer;

                    // Every card gets LoadCameras and the container, so an action taken on one
                    // card can rebuild the whole list.
                    return new LicensedCameraCardModel(
                        model,
                        camera.Manufacturer,
                        camera.SerialNumber,
                        camera.InterfaceType,
                        manufacturer,
                        cameraName,
                        presetName,
                        useInChallenge,
                        LoadCameras,
                        camera,
                        _services);
                })
                .ToList();

            var cameraCount = cameraCards.Count;
            // The total comes from the built list, while the challenge count and its limit come
            // from separate service calls.
            var challengeCameraCount = _cameraService.GetUseInChallengeCameraCount();
            var challengeCameraLimit = _cameraService.GetChallengeCameraCountLimit();
            // With 5 cameras, 2 marked for challenge and a limit of 3, the title reads "All
            // cameras: 5 | Challenge cameras: 2/3".
            WindowTitle = $"All cameras: {cameraCount} | Challenge cameras: {challengeCameraCount}/{challengeCameraLimit}";

            LicensedCameras = new ObservableCollection<LicensedCameraCardModel>(cameraCards);
        }

        #region Notify property changed methods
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
        #endregion
    }
}
