/*
 * Backs a WPF dialog that creates or edits a scene: a name, two flags, a placeholder background,
 * six placeholder logo slots and six stream logo slots, each slot holding one media resource. The
 * constructor loads every media resource from MediaResourceStore. In edit mode it then copies the
 * stored scene into the bound properties, whose setters raise PropertyChanged so the view
 * refreshes. Each reset command clears one slot to null. Save trims and checks the name, builds a
 * Scene from the current property values, writes it through SceneStore, closes the view and then
 * awaits the optional after-save callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixremex.Application.Stores.MediaResources;
using Ixremex.Application.Stores.Scenes;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class SceneEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor. It chooses the WindowTitle text and decides whether Save
        /// reuses Id or makes a new Guid.
        /// </summary>
        private readonly bool _isEditMode;
        private bool _logosColumnsVisible;
        private bool _showIxremexLogo;
        private string _name;
        private string _validationMessage;
        /// <summary>
        /// The list the slot pickers choose from. LoadScene fills each slot with an element of this
        /// list, looked up by Id, rather than with the resource object stored in the scene.
        /// </summary>
        private IEnumerable<MediaResource> _mediaResources;
        private MediaResource _placeholderBackground;
        private MediaResource _placeholderSlot1;
        private MediaResource _placeholderSlot2;
        private MediaResource _placeholderSlot3;
        private MediaResource _placeholderSlot4;
        private MediaResource _placeholderSlot5;
        private MediaResource _placeholderSlot6;
        private MediaResource _streamSlot1;
        private MediaResource _streamSlot2;
        private MediaResource _streamSlot3;
        private MediaResource _streamSlot4;
        private MediaResource _streamSlot5;
        private MediaResource _streamSlot6;

        public ICommand ResetPlaceholderBackground { get; }
        public ICommand ResetPlaceholderSlot1 { get; }
        public ICommand ResetPlaceholderSlot2 { get; }
        public ICommand ResetPlaceholderSlot3 { get; }
        public ICommand ResetPlaceholderSlot4 { get; }
        public ICommand ResetPlaceholderSlot5 { get; }
        public ICommand ResetPlaceholderSlot6 { get; }
        public ICommand ResetStreamSlot1 { get; }
        public ICommand ResetStreamSlot2 { get; }
        public ICommand ResetStreamSlot3 { get; }
        public ICommand ResetStreamSlot4 { get; }
        public ICommand ResetStreamSlot5 { get; }
        public ICommand ResetStreamSlot6 { get; }

        /// <summary>
        /// Null until LoadScene sets it, and it raises no change notice. Save uses it to keep the
        /// edited scene's Id and to exclude that scene from the name uniqueness check.
        /// </summary>
        public Guid? Id { get; set; }

        public bool LogosColumnsVisible
        {
            get => _logosColumnsVisible;
            set
            {
                _logosColumnsVisible = value;
                OnPropertyChanged(nameof(LogosColumnsVisible));
            }
        }
        public bool ShowIxremexLogo
        {
            get => _showIxremexLogo;
            set
            {
                _showIxremexLogo = value;
                OnPropertyChanged(nameof(ShowIxremexLogo));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value; OnPropertyChanged(nameof(Name));
            }
        }
        public string ValidationMessage
        {
            get => _validationMessage;
            set
            {
                _validationMessage = value;
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }

        public IEnumerable<MediaResource> MediaResources
        {
            get => _mediaResources;
            set
            {
                _mediaResources = value;
                OnPropertyChanged(nameof(MediaResources));
            }
        }

        /// <summary>
        /// Filtered again on every read, keeping only resources of type Image. It raises no change
        /// notice of its own, so LoadScene raises one by name.
        /// </summary>
        public IEnumerable<MediaResource> Images => MediaResources.Where(m => m.Type == MediaResourceType.Image);

        public ICommand Save { get; }
        /// <summary>
        /// Assigned straight from the constructor argument and invoked by CloseView once a save
        /// succeeds.
        /// </summary>
        public event Action RequestClose;

        /// <summary>
        /// For example, in edit mode with Name "Intro" this gives "Update scene Intro". Only
        /// LoadScene raises its change notice, so the view reads it again only then.
        /// </summary>
        public string WindowTitle => _isEditMode ? $"Update scene {Name}" : "Add new scene";

        public MediaResource PlaceholderBackground
        {
            get => _placeholderBackground;
            set
            {
                _placeholderBackground = value;
                OnPropertyChanged(nameof(PlaceholderBackground));
            }
        }
        public MediaResource PlaceholderSlot1
        {
            get => _placeholderSlot1;
            set
            {
                _placeholderSlot1 = value;
                OnPropertyChanged(nameof(PlaceholderSlot1));
            }
        }
        public MediaResource PlaceholderSlot2
        {
            get => _placeholderSlot2;
            set
            {
                _placeholderSlot2 = value;
                OnPropertyChanged(nameof(PlaceholderSlot2));
            }
        }
        public MediaResource PlaceholderSlot3
        {
            get => _placeholderSlot3;
            set
            {
                _placeholderSlot3 = value;
                OnPropertyChanged(nameof(PlaceholderSlot3));
            }
        }
        public MediaResource PlaceholderSlot4
        {
            get => _placeholderSlot4;
            set
            {
                _placeholderSlot4 = value;
                OnPropertyChanged(nameof(PlaceholderSlot4));
            }
        }
        public MediaResource PlaceholderSlot5
        {
            get => _placeholderSlot5;
            set
            {
                _placeholderSlot5 = value;
                OnPropertyChanged(nameof(PlaceholderSlot5));
            }
        }
        public MediaResource PlaceholderSlot6
        {
            get => _placeholderSlot6;
            set
            {
                _placeholderSlot6 = value;
                OnPropertyChanged(nameof(PlaceholderSlot6));
            }
        }

        public MediaResource StreamSlot1
        {
            get => _streamSlot1;
            set
            {
                _streamSlot1 = value;
                OnPropertyChanged(nameof(StreamSlot1));
            }
        }
        public MediaResource StreamSlot2
        {
            get => _streamSlot2;
            set
            {
                _streamSlot2 = value;
                OnPropertyChanged(nameof(StreamSlot2));
            }
        }
        public MediaResource StreamSlot3
        {
            get => _streamSlot3;
            set
            {
                _streamSlot3 = value;
                OnPropertyChanged(nameof(StreamSlot3));
            }
        }
        public MediaResource StreamSlot4
        {
            get => _streamSlot4;
            set
            {
                _streamSlot4 = value;
                OnPropertyChanged(nameof(StreamSlot4));
            }
        }
        public MediaResource StreamSlot5
        {
            get => _streamSlot5;
            set
            {
                _streamSlot5 = value;
                OnPropertyChanged(nameof(StreamSlot5));
            }
        }
        public MediaResource StreamSlot6
        {
            get => _streamSlot6;
            set
            {
                _streamSlot6 = value;
                OnPropertyChanged(nameof(StreamSlot6));
            }
        }
        /// <summary>
        /// sceneId switches the dialog to edit mode and names the scene to load. afterSaveSuccess,
        /// if given, runs after a successful save has closed the view.
        /// </summary>
        public SceneEditViewModel(Action requestClose, Guid? sceneId = null, Func<Task> afterSaveSuccess = null)
        {
            ResetPlaceholderBackground = new RelayCommand(_ => PlaceholderBackground = null);
            ResetPlaceholderSlot1 = new RelayCommand(_ => PlaceholderSlot1 = null);
            ResetPlaceholderSlot2 = new RelayCommand(_ => PlaceholderSlot2 = null);
            ResetPlaceholderSlot3 = new RelayCommand(_ => PlaceholderSlot3 = null);
            ResetPlaceholderSlot4 = new RelayCommand(_ => PlaceholderSlot4 = null);
            ResetPlaceholderSlot5 = new RelayCommand(_ => PlaceholderSlot5 = null);
            ResetPlaceholderSlot6 = new RelayCommand(_ => PlaceholderSlot6 = null);
            ResetStreamSlot1 = new RelayCommand(_ => StreamSlot1 = null);
            ResetStreamSlot2 = new RelayCommand(_ => StreamSlot2 = null);
            ResetStreamSlot3 = new RelayCommand(_ => StreamSlot3 = null);
            ResetStreamSlot4 = new RelayCommand(_ => StreamSlot4 = null);
            ResetStreamSlot5 = new RelayCommand(_ => StreamSlot5 = null);
            ResetStreamSlot6 = new RelayCommand(_ => StreamSlot6 = null);

            // ToList reads the store once into a list that later lookups reuse. It must run before
            // LoadScene, which searches this list to fill the slots.
            MediaResources = MediaResourceStore.GetAllMediaResources().ToList();
            RequestClose = requestClose;
            if (sceneId.HasValue)
            {


                _isEditMode = true;
                // Loaded before the constructor returns, so Save always finds Id set and a late
                // load cannot overwrite what the user types.
                LoadScene(sceneId);

            }
            else
            {
                _isEditMode = false;
            }

            // The save handler; the steps run in order and stop at the first failed check.
            Save = new AsyncCommand(async args =>
            {
                // Clears the message from an earlier attempt, so a failed check shows only its own
                // text.
                ValidationMessage = string.Empty;
                // The trimmed value is written back, so both the check and the stored scene use
                // it; " Intro " becomes "Intro". A null name stays null and fails the next check.
                Name = Name?.Trim();
                if (string.IsNullOrWhiteSpace(Name))
                {
                    ValidationMessage = "Name is required";
                    return;
                }
                // The comparison ignores case under the invariant culture, and the scene with the
                // same Id is skipped so an edit may keep its own name. In add mode Id is null, so
                // every stored scene counts; entering "intro" when "Intro" exists is rejected.
                if (SceneStore.GetAllScenes().Any(s =>
                        s.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase) && s.Id != Id))
                {
                    ValidationMessage = "Name must be unique";
                    return;
                }

                // The stored Id is the loaded Id in edit mode and a fresh Guid otherwise.
                // LogosColumnsVisible maps to Stream.LogosVisible, and each slot is copied as it
                // stands, null included.
                var scene = new Scene
                {
                    Id = _isEditMode ? Id.Value : Guid.NewGuid(),
                    Name = Name,
                    ShowIxremexLogo = this.ShowIxremexLogo,
                    Placeholder = new PlaceholderScene
                    {
                        Background = PlaceholderBackground,
                        LogoSlot1 = PlaceholderSlot1,
                        LogoSlot2 = PlaceholderSlot2,
                        LogoSlot3 = PlaceholderSlot3,
                        LogoSlot4 = PlaceholderSlot4,
                        LogoSlot5 = PlaceholderSlot5,
                        LogoSlot6 = PlaceholderSlot6
                    },
                    Stream = new StreamScene
                    {
                        LogoSlot1 = StreamSlot1,
                        LogoSlot2 = StreamSlot2,
                        LogoSlot3 = StreamSlot3,
                        LogoSlot4 = StreamSlot4,
                        LogoSlot5 = StreamSlot5,
                        LogoSlot6 = StreamSlot6,
                        LogosVisible = LogosColumnsVisible
                    }
                };

                // The store is written before the view closes. The callback runs only after both
                // steps, and only if one was passed.
                SceneStore.AddOrUpdateScene(scene);
                CloseView();
                if (afterSaveSuccess != null)
                    await afterSaveSuccess();
            });
        }

        /// <summary>
        /// Copies a stored scene into the bound properties. The caller must pass a value, because
        /// sceneId.Value is read with no check.
        /// </summary>
        private void LoadScene(Guid? sceneId = null)
        {
            var scene = SceneStore.GetSceneById(sceneId.Value);
            Id = scene.Id;
            Name = scene.Name;
            // Raised here because WindowTitle depends on Name, and the Name setter does not notify
            // it.
            OnPropertyChanged(nameof(WindowTitle));
            // Each slot is resolved by matching Ids against MediaResources. An empty stored slot
            // yields a null Id that matches nothing, so the slot stays null. A stored resource
            // whose Id is not in the list also leaves the slot null.
            PlaceholderBackground =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.Background?.Id);
            PlaceholderSlot1 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot1?.Id);
            PlaceholderSlot2 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot2?.Id);
            PlaceholderSlot3 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot3?.Id);
            PlaceholderSlot4 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot4?.Id);
            PlaceholderSlot5 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot5?.Id);
            PlaceholderSlot6 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Placeholder.LogoSlot6?.Id);
            StreamSlot1 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot1?.Id);
            StreamSlot2 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot2?.Id);
            StreamSlot3 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot3?.Id);
            StreamSlot4 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot4?.Id);
            StreamSlot5 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot5?.Id);
            StreamSlot6 =
                MediaResources.FirstOrDefault(m => m.Id == scene.Stream.LogoSlot6?.Id);
            LogosColumnsVisible = scene.Stream.LogosVisible;
            ShowIxremexLogo = scene.ShowIxremexLogo;
            // Raised again so bindings that depend on the list, including the computed Images,
            // read it after the load.
            OnPropertyChanged(nameof(MediaResources));
            OnPropertyChanged(nameof(Images));
        }

        /// <summary>
        /// Calls RequestClose only when it has at least one handler; a null delegate is skipped
        /// through ?.
        /// </summary>
        private void CloseView()
        {
            if (RequestClose?.GetInvocationList().Length > 0)
                RequestClose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed; the setters in
        /// this class pass nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the default comparer finds the values equal, it returns false and raises nothing.
        /// Otherwise it assigns the field, raises the notice and returns true.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
