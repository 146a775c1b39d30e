/*
 * Backs the window that creates a preset or updates an existing one through PresetProvider. When
 * given an id, the constructor fills PresetId, Name, FrameWidth, FrameHeight and Fps from the
 * stored preset. Save builds a PresetEntity from those properties, keeping PresetId in edit mode
 * or using a new Guid otherwise. It then passes the entity to PresetProvider.AddOrUpdate, closes
 * the window through RequestClose and awaits the optional afterSaveSuccess callback. Save does no
 * checks of its own, so whatever the bound fields hold is stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixremex.Application.Providers;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class PresetEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled only by LoadPreset, and Save reads PresetId.Value only in edit mode, so it stays
        /// null for new presets.
        /// </summary>
        public Guid? PresetId { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private long _frameWidth;

        public long FrameWidth
        {
            get => _frameWidth;
            set
            {
                _frameWidth = value;
                OnPropertyChanged(nameof(FrameWidth));
            }
        }

        private long _frameHeight;

        public long FrameHeight
        {
            get => _frameHeight;
            set
            {
                _frameHeight = value;
                OnPropertyChanged(nameof(FrameHeight));
            }
        }

        /// <summary>
        /// ushort keeps Fps between 0 and 65535, so negative rates cannot be held.
        /// </summary>
        private ushort _fps;

        public ushort Fps
        {
            get => _fps;
            set
            {
                _fps = value;
                OnPropertyChanged(nameof(Fps));
            }
        }

        public ICommand Save { get; private set; }

        #region Window events

        public event Action RequestClose;

        #endregion

        /// <summary>
        /// Set only by the constructor; it chooses the title text and whether Save keeps PresetId
        /// or makes a new Guid.
        /// </summary>
        private bool _isEditMode;

        public string WindowTitle
        {
            get { return !_isEditMode ? "Create new preset" : "Update preset " + Name; }
        }

        /// <summary>
        /// An instance built here stays out of edit mode and has a null Save; only code inside the
        /// class can call it.
        /// </summary>
        private PresetEditViewModel()
        {
        }

        public PresetEditViewModel(Action requestClose, Guid? presetId = null, Func<Task> afterSaveSuccess = null)
        {
            if (presetId.HasValue)
            {
                _isEditMode = true;
                // Loaded before the constructor returns, so Save in edit mode, which reads
                // PresetId.Value, always finds it set.
                _ = LoadPreset(presetId, afterSaveSuccess);
            }
            else
            {
                _isEditMode = false;
            }

            RequestClose = requestClose;
            // Save itself needs nothing loaded beyond PresetId in edit mode; every other field is
            // copied as currently bound.
            Save = new AsyncCommand(async args =>
            {
                var preset = new PresetEntity
                {
                    Id = _isEditMode ? PresetId.Value : Guid.NewGuid(),
                    Name = Name,
                    FrameWidth = FrameWidth,
                    FrameHeight = FrameHeight,
                    Fps = Fps,
                };
                // Both branches make the same call, so only the Id chosen above differs between
                // create and edit.
                if (_isEditMode)
                {
                    PresetProvider.AddOrUpdate(preset);
                }
                else
                {
                    PresetProvider.AddOrUpdate(preset);
                }

                // The window closes before the callback is awaited, so the callback runs after the
                // view is gone.
                CloseView();

                // With no callback, ?. yields null and null > 0 is false, so the await is skipped.
                if (afterSaveSuccess?.GetInvocationList().Length > 0)
                {
                    await afterSaveSuccess.Invoke();
                }
            });
        }

        /// <summary>
        /// Contains no await, so it runs to the end inside the call and the task the constructor
        /// discards is already complete. presetId.Value throws on null, and afterSaveSuccess is not
        /// used here.
        /// </summary>
        public async Task LoadPreset(Guid? presetId = null,
            Func<Task> afterSaveSuccess = null)
        {
            var preset = PresetProvider.GetById(presetId.Value);
            PresetId = preset.Id;
            Name = preset.Name;
            // Raised once Name is set, so the title reads "Update preset " followed by the loaded
            // name instead of ending with nothing.
            OnPropertyChanged(nameof(WindowTitle));
            FrameWidth = preset.FrameWidth;
            FrameHeight = preset.FrameHeight;
            Fps = preset.Fps;
        }

        private void CloseView()
        {
            // A null requestClose leaves no handler, so the comparison is false and nothing is
            // invoked.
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
            // Returns false without storing or notifying when the values are equal, and true after
            // updating and notifying otherwise.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false; // no-op
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
