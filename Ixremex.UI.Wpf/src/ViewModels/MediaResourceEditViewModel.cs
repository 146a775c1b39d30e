/*
 * Backs the window that adds a media resource or edits an existing one, checking the input and
 * writing it through MediaResourceStore. The constructor fills the type list and selects its first
 * entry. When given an id, it loads the stored resource into Id, Name, MediaResourcePath and
 * SelectedMediaType. ChooseMediaResource opens a file dialog filtered by the selected type. Save
 * checks the name, the path and whether the file exists, in that order, then builds a
 * MediaResource and hands it to the store. On success the window closes through RequestClose and
 * the optional afterSaveSuccess callback is awaited; on failure the store's message goes to
 * ValidationMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Ixremex.Application.Stores.MediaResources;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class MediaResourceEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed by the constructor and true only when an id was passed. It sets the window title,
        /// hides the file and type pickers, and makes Save reuse the loaded Id instead of a new
        /// Guid.
        /// </summary>
        private readonly bool _isEditMode;
        /// <summary>
        /// Both start collapsed and have no notifying setters, so the SelectedMediaType setter
        /// raises their change events itself after switching them.
        /// </summary>
        public Visibility ImagePickerVisibility { get; private set; } = Visibility.Collapsed;
        public Visibility VideoPickerVisibility { get; private set; } = Visibility.Collapsed;

        private string _name;
        /// <summary>
        /// Set only by LoadMediaResource in edit mode, and Save reads Id.Value only in that mode,
        /// so it stays null for new resources.
        /// </summary>
        public Guid? Id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _mediaResourcePath;

        public string MediaResourcePath
        {
            get => _mediaResourcePath;
            set
            {
                _mediaResourcePath = value;
                OnPropertyChanged(nameof(MediaResourcePath));
            }
        }

        private AvailableMediaResourceType _selectedMediaType;

        public AvailableMediaResourceType SelectedMediaType
        {
            get => _selectedMediaType;
            set
            {
                _selectedMediaType = value;
                // Only Image and Video switch the pickers; any other type leaves both visibilities
                // as they were, so coming from Video the video picker stays shown.
                if (_selectedMediaType.Type == MediaResourceType.Image)
                {
                    VideoPickerVisibility = Visibility.Collapsed;
                    ImagePickerVisibility = Visibility.Visible;
                }

                if (_selectedMediaType.Type == MediaResourceType.Video)
                {
                    ImagePickerVisibility = Visibility.Collapsed;
                    VideoPickerVisibility = Visibility.Visible;
                }

                OnPropertyChanged(nameof(SelectedMediaType));
                OnPropertyChanged(nameof(ImagePickerVisibility));
                OnPropertyChanged(nameof(VideoPickerVisibility));
            }
        }


        public ICommand Save { get; }
        public ICommand ChooseMediaResource { get; }

        #region Window events

        public event Action RequestClose;

        #endregion


        public string WindowTitle
        {
            get
            {
                // With Name still null this reads "Update media resource ". For that reason
                // LoadMediaResource raises this property's change after Name is set.
                return !_isEditMode ? "Add new media resource" : "Update media resource " + Name;
            }
        }

        /// <summary>
        /// In edit mode both pickers are hidden, so the view offers no way to change the stored
        /// file or type. Both values are fixed after construction and never raise a change.
        /// </summary>
        public Visibility ChooseMediaResourceButtonVisibility
        {
            get => _isEditMode == false ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility MediaTypeSelectorVisibility
        {
            get => _isEditMode == false ? Visibility.Visible : Visibility.Collapsed;
        }

        private IEnumerable<AvailableMediaResourceType> _availableMediaResourceTypes;

        public IEnumerable<AvailableMediaResourceType> AvailableMediaResourceTypes
        {
            get => _availableMediaResourceTypes;
            set
            {
                _availableMediaResourceTypes = value;
                OnPropertyChanged(nameof(AvailableMediaResourceTypes));
            }
        }

        private string _validationMessage;

        public string ValidationMessage
        {
            get => _validationMessage;
            set
            {
                _validationMessage = value;
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }

        public MediaResourceEditViewModel(Action requestClose, Guid? mediaResourceId = null, Func<Task> afterSaveSuccess = null)
        {
            // Must run before the next line and before LoadMediaResource, because both read this
            // list; First() throws if the list is empty.
            AvailableMediaResourceTypes = MediaResourceTypes.AvailableMediaResourceTypes;
            SelectedMediaType = AvailableMediaResourceTypes.First();
            ChooseMediaResource = new AsyncCommand(args =>
            {
                // The filter is read at click time, so switching the type before choosing limits
                // the dialog to that type's files.
                var openFileDialog = new OpenFileDialog()
                {
                    Filter = SelectedMediaType.FileFilter
                };
                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    MediaResourcePath = openFileDialog.FileName;
                }
                else
                {
                    // Cancelling the dialog clears any earlier choice, so Save then stops with
                    // "Please choose a media resource".
                    MediaResourcePath = null;
                }

                return Task.CompletedTask;
            });
            RequestClose = requestClose;
            if (mediaResourceId != null)
            {
                _isEditMode = true;
                // Loaded before the constructor returns, so Save in edit mode always finds Id set.
                LoadMediaResource(mediaResourceId);
            }
            else
            {
                _isEditMode = false;
            }

            Save = new AsyncCommand(async args =>
            {
                // Cleared first so a message from an earlier attempt doesn't linger. The checks
                // stop at the first failure, so an empty name is reported even when no file was
                // chosen.
                ValidationMessage = string.Empty;
                if (string.IsNullOrWhiteSpace(Name))
                {
                    ValidationMessage = "Name is required";
                    return;
                }

                if (string.IsNullOrWhiteSpace(MediaResourcePath))
                {
                    ValidationMessage = "Please choose a media resource";
                    return;
                }

                // Checked at save time, so a file moved or deleted after it was picked or loaded
                // is caught here.
                if (File.Exists(MediaResourcePath) == false)
                {
                    ValidationMessage = "File does not exist";
                    return;
                }

                // The extension comes from the path, so intro.mp4 gives .mp4. Type comes from the
                // selector, not from the file itself.
                var mediaResource = new MediaResource
                {
                    Id = _isEditMode ? Id.Value : Guid.NewGuid(),
                    Name = Name,
                    Path = MediaResourcePath,
                    Type = SelectedMediaType.Type,
                    Extension = Path.GetExtension(MediaResourcePath)
                };
                
                var (isSuccess, resultMessage) = MediaResourceStore.AddOrUpdateMediaResource(mediaResource);

                if (isSuccess)
                {
                    // The window is closed before the callback is awaited, so whatever the
                    // callback refreshes updates after the view is gone.
                    CloseView();
                    // With no callback, ?. makes the left side null and null > 0 is false, so the
                    // await is skipped.
                    if (afterSaveSuccess?.GetInvocationList().Length > 0)
                    {
                        await afterSaveSuccess.Invoke();
                    }
                }
                else
                {
                    ValidationMessage = resultMessage;
                }
            });
        }
        private void LoadMediaResource(Guid? mediaResourceId = null)
        {
            // mediaResourceId.Value throws on null; the constructor calls this only with a
            // non-null id.
            var mediaResource = MediaResourceStore.GetMediaResourceById(mediaResourceId.Value);

            Id = mediaResource.Id;
            Name = mediaResource.Name;
            OnPropertyChanged(nameof(WindowTitle));
            MediaResourcePath = mediaResource.Path;
            // Picking the list entry of the stored type also switches the picker visibility; First
            // throws if that type is not in AvailableMediaResourceTypes.
            SelectedMediaType = AvailableMediaResourceTypes.First(x => x.Type == mediaResource.Type);
        }

        private void CloseView()
        {
            // A null requestClose leaves no handler, so the null-conditional yields null, the
            // comparison is false and closing does nothing.
            if (RequestClose?.GetInvocationList().Length > 0)
                RequestClose();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        // Notifies listeners that a property value has changed
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // A convenience utility to check for change and fire event only when needed
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Returns false and stores nothing when the default equality comparer finds the values
            // equal; otherwise it stores the value, notifies and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false; // no-op
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
