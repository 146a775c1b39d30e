/*
 * Holds one camera's details and settings for a dialog that either adopts a new camera or
 * configures an existing one. The constructor fills read-only hardware details and puts
 * placeholder text in place of missing ones. It also takes the save and inspect commands and the
 * list of roles from the caller. The inspection result starts empty and is replaced through a
 * notifying property. The window title depends on the mode.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.ViewModels.Shared;
using System.Windows.Media.Media3D;
using RecEngine.Engine.Abstractions.Camera.Settings;
using System;
using LightInject;
using System.Security.Cryptography;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class CameraConfigurationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Private, so outside callers must use the constructor that takes all values.
        /// </summary>
        private CameraConfigurationViewModel()
        {
        }

        public CameraConfigurationViewModel(string connectId, string ixremexLabel, string name, string interfaceType, string model, string vendor, string serialNumber, bool useInChallenge, IEnumerable<CameraRoleItemViewModel> cameraRoles, AsyncCommand saveCameraConfiguration, AsyncCommand inspectCamera, bool isAdoptingMode, CameraRoleItemViewModel selectedCameraRole = null)
        {
            ConnectId = connectId;
            IxremexLabel = ixremexLabel;
            UseInChallenge = useInChallenge;
            Name = name;
            // Null or empty interface, model, vendor and serial values are replaced by a fixed
            // placeholder text, so the view never shows a blank field; Name gets no such
            // substitution.
            InterfaceType = string.IsNullOrEmpty(interfaceType) ? "Unknow" : interfaceType;
            Model = string.IsNullOrEmpty(model) ? "Unknow" : model;
            Vendor = string.IsNullOrEmpty(vendor) ? "Unknow" : vendor;
            SerialNumber = string.IsNullOrEmpty(serialNumber) ? "Unknow" : serialNumber;
            CameraRoles = cameraRoles;
            // Starts with an empty inspection so bindings have an object before any inspection
            // runs. A later result assigned through the property refreshes the view.
            CameraSettingsInspection = CameraSettingsInspectionViewModel.Empty();
            SaveCameraConfiguration = saveCameraConfiguration;
            InspectCamera = inspectCamera;
            IsAdoptingMode = isAdoptingMode;
            // With the default null argument, no role is preselected.
            SelectedCameraRole = selectedCameraRole;
        }

        public bool IsAdoptingMode { get; }

        public string ConnectId { get; }

        /// <summary>
        /// IxremexLabel and UseInChallenge raise no change notification, so values set from code do not
        /// refresh the view.
        /// </summary>
        public string IxremexLabel { get; set; }

        public bool UseInChallenge {  get; set; }
        public string Name { get; }

        public string InterfaceType { get; }

        public string Model { get; }

        public string Vendor { get; }

        public string SerialNumber { get; }

        private CameraRoleItemViewModel _selectedCameraRole;

        public CameraRoleItemViewModel SelectedCameraRole
        {
            get { return _selectedCameraRole; }
            set { _selectedCameraRole = value; OnPropertyChanged(); }
        }

        public IEnumerable<CameraRoleItemViewModel> CameraRoles { get; }

        /// <summary>
        /// Writing this public field directly skips the change notification; only the property
        /// setter refreshes the view.
        /// </summary>
        public bool _isInspectButtonEnabled = true;
        public bool IsInspectButtonEnabled
        {
            get 
            {
                return _isInspectButtonEnabled;
            }
            set 
            {
                _isInspectButtonEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initial button caption. As with the enabled flag, only assignments through the property
        /// notify the view.
        /// </summary>
        public string _inspectButtonText = "Inspect";

        public string InspectButtonText
        {
            get 
            {
                
                return _inspectButtonText;
            }
            set 
            {
                _inspectButtonText = value; OnPropertyChanged();
                
            }
        }

        private CameraSettingsInspectionViewModel _cameraSettingsInspection;

        public CameraSettingsInspectionViewModel CameraSettingsInspection
        {
            get { return _cameraSettingsInspection; }
            set { _cameraSettingsInspection = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Worked out on each read: with IsAdoptingMode true and Name "Cam1" it reads "Adopting
        /// camera - Cam1". It never needs a notification because both inputs are get-only.
        /// </summary>
        public string WindowTitle => IsAdoptingMode ? "Adopting camera - " + Name : "Configuring camera - " + Name;

        public AsyncCommand SaveCameraConfiguration { get; }
        public AsyncCommand InspectCamera { get; }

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
    }
}
