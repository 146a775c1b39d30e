/*
 * Backs a dialog that creates a new team or edits an existing one. The constructor picks the mode
 * from whether a team id is given and, in edit mode, fills Name, the logo bytes and the preview
 * from TeamProvider. ChooseLogo lets the user pick an image file, keeping its bytes and
 * lower-cased extension for saving and a frozen bitmap for display. Save writes a TeamEntity built
 * from the current state through TeamProvider.AddOrUpdate, asks the view to close and then awaits
 * the caller's after-save callback.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ixremex.Application.Providers;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Services.Images;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class TeamEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by LoadTeam; Save reads it in edit mode.
        /// </summary>
        public Guid? TeamId { get; set; }
        #region UI bound properties
        private string _name;

        private string _logoExtension;
        private byte[] _logoBytes;
        private BitmapImage _logo;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public BitmapImage Logo
        {
            get => _logo;
            private set
            {
                _logo = value;
                OnPropertyChanged();
            }
        }

        public ICommand Save { get; private set; }
        public ICommand ChooseLogo { get; private set; }

        #endregion

        #region ViewModel state
        private bool _isEditMode;
        public event Action RequestClose;

        /// <summary>
        /// Computed from Name and the mode, so it raises no change of its own when Name changes;
        /// LoadTeam announces it after filling Name.
        /// </summary>
        public string WindowTitle =>
            !_isEditMode
                ? "Create new team"
                : $"Update team {Name}";

        /// <summary>
        /// Keeps the view model from being built without the close callback the public constructor
        /// takes.
        /// </summary>
        private TeamEditViewModel() { }

        #endregion

        public TeamEditViewModel(
            Action requestClose,
            Guid? teamId = null,
            Func<Task> afterSaveSuccess = null)
        {
            // In edit mode the team loads before the constructor returns, so Save finds TeamId
            // set. An exception in the load stays in the returned task and reaches the app's
            // error log.
            if (teamId != null)
            {
                _isEditMode = true;
                _ = LoadTeam(teamId, afterSaveSuccess);
            }
            else
            {
                _isEditMode = false;
            }

            RequestClose = requestClose;

            Save = new AsyncCommand(async args =>
            {
                // A new entity is built on each Save: edit mode reuses the loaded id, so the
                // stored team is overwritten, while create mode mints a fresh Guid. Logo fields
                // stay null if no image was chosen or loaded.
                var team = new TeamEntity
                {
                    Id = _isEditMode ? TeamId.Value : Guid.NewGuid(),
                    Name = Name,
                    LogoExtension = _logoExtension,
                    Logo = _logoBytes
                };

                if (_isEditMode)
                {
                    TeamProvider.AddOrUpdate(team);
                }
                else
                {
                    TeamProvider.AddOrUpdate(team);
                }

                // The view closes first and the caller's callback, such as a list refresh, runs
                // afterwards.
                CloseView();
                if (afterSaveSuccess != null && afterSaveSuccess.GetInvocationList().Length > 0)
                {
                    await afterSaveSuccess();
                }
            });

            ChooseLogo = new AsyncCommand(args =>
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp"
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // (false) and null as "no file chosen".
                if (dialog.ShowDialog() == true)
                {
                    var filePath = dialog.FileName;

                    var image = new BitmapImage(new Uri(filePath));
                    image.Freeze(); // Preparing for worker thread access
                    // Lower-cased for storage, so "Logo.PNG" is stored as ".png".
                    _logoExtension = Path.GetExtension(filePath)?.ToLowerInvariant();
                    // The bytes are what Save persists; the bitmap above is only the preview, and
                    // nothing is written until Save runs.
                    _logoBytes = File.ReadAllBytes(filePath);

                    Logo = image;
                }

                return Task.CompletedTask;
            });
        }


        /// <summary>
        /// Has no await, so it runs to completion synchronously; teamId must be non-null, because
        /// .Value throws otherwise.
        /// </summary>
        public async Task LoadTeam(
            Guid? teamId = null,
            Func<Task> afterSaveSuccess = null)
        {
            var team = TeamProvider.GetById(teamId.Value);

            TeamId = team.Id;
            Name = team.Name;
            OnPropertyChanged(nameof(WindowTitle));
            // Keeping the stored bytes and extension means a Save without a new logo choice writes
            // the existing logo back.
            _logoBytes = team.Logo;
            _logoExtension = team.LogoExtension;
            Logo = ImageSerializer.DeserializeBitmapImage(team.Logo);
        }

        /// <summary>
        /// Invokes the close request only when something has subscribed to it.
        /// </summary>
        private void CloseView()
        {
            if (RequestClose != null && RequestClose.GetInvocationList().Length > 0)
            {
                RequestClose();
            }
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
