/*
 * Backs the scenes manager page, which shows media resources and scenes as card lists, each card
 * carrying edit and delete commands. The constructor starts two background loads. Each load reads
 * every item from its static store, builds card models whose commands capture that item, and
 * replaces the list property. It then sets the count, which also refreshes the tab title. Edit
 * windows get a callback that reloads the matching list. Deletes go through a question prompt and
 * reload the list afterwards. A media resource cannot be deleted while any scene references it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixremex.Application.Stores.MediaResources;
using Ixremex.Application.Stores.Scenes;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Controls.ScenesManager;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class ScenesManagerViewModel : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// A changed value raises notifications for both the count and MediaResourcesTitle, because the
    /// title is computed and has no setter of its own to notify. Setting an equal value raises
    /// nothing.
    /// </summary>
    public int MediaResourcesCount
    {
        get => _mediaResourcesCount;
        set
        {
            if (_mediaResourcesCount != value)
            {
                _mediaResourcesCount = value;
                OnPropertyChanged(nameof(MediaResourcesCount));
                OnPropertyChanged(nameof(MediaResourcesTitle));
            }
        }
    }

    /// <summary>
    /// Works like MediaResourcesCount: a changed value also notifies ScenesTitle.
    /// </summary>
    public int ScenesCount
    {
        get => _scenesCount;
        set
        {
            if (_scenesCount != value)
            {
                _scenesCount = value;
                OnPropertyChanged(nameof(ScenesCount));
                OnPropertyChanged(nameof(ScenesTitle));
            }
        }
    }

    /// <summary>
    /// For example, a count of 3 gives "Media Resources (3)".
    /// </summary>
    public string MediaResourcesTitle => $"Media Resources ({MediaResourcesCount})";

    public string ScenesTitle => $"Scenes ({ScenesCount})";

    public ICommand OpenMediaResourceEditWindow { get; }
    public ICommand OpenSceneEditWindow { get; }

    private int _mediaResourcesCount;
    private int _scenesCount;
    private List<MediaResourceCardModel> _mediaResources;
    private List<SceneCardModel> _scenes;

    /// <summary>
    /// The setter notifies on every assignment, even when the same reference is assigned. Bindings
    /// see only whole-list replacement, not changes to individual items.
    /// </summary>
    public List<MediaResourceCardModel> MediaResources
    {
        get => _mediaResources;
        set
        {
            _mediaResources = value;
            OnPropertyChanged();
        }
    }

    public List<SceneCardModel> Scenes
    {
        get => _scenes;
        set
        {
            _scenes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Fetches all scenes from the store on every call. It returns true if the id matches the
    /// placeholder background, any of the six placeholder logo slots, or any of the six stream logo
    /// slots. An empty slot yields a null id, which never equals a Guid. An empty store gives
    /// false.
    /// </summary>
    private bool MediaResourceIsUsedInScene(Guid mediaResourceId)
    {
        var scenes = SceneStore.GetAllScenes();

        return scenes.Any(s =>
            s.Placeholder.Background?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot1?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot2?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot3?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot4?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot5?.Id == mediaResourceId ||
            s.Placeholder.LogoSlot6?.Id == mediaResourceId ||
            s.Stream.LogoSlot1?.Id == mediaResourceId ||
            s.Stream.LogoSlot2?.Id == mediaResourceId ||
            s.Stream.LogoSlot3?.Id == mediaResourceId ||
            s.Stream.LogoSlot4?.Id == mediaResourceId ||
            s.Stream.LogoSlot5?.Id == mediaResourceId ||
            s.Stream.LogoSlot6?.Id == mediaResourceId
        );
    }

    /// <summary>
    /// Rebuilds every card from the store. Each card's two commands close over that card's resource
    /// record mr, so they act on the right id and name.
    /// </summary>
    private async Task LoadMediaResources()
    {
        MediaResources = MediaResourceStore
            .GetAllMediaResources()
            .Select(mr => new MediaResourceCardModel(mr.Id, mr.Name, mr.Path, mr.Type, new AsyncCommand(_ =>
            {
                // onEdit
                var mediaResourceEdit = new MediaResourceEdit(mr.Id, async () => { await LoadMediaResources(); });
                // The edit window receives the resource id and a callback that reloads this list,
                // so the cards reflect saved edits.
                mediaResourceEdit.ShowDialog();
                return Task.CompletedTask;
            }), new AsyncCommand(_ =>
            {
                // onDelete
                if (MediaResourceIsUsedInScene(mr.Id))
                {
                    // A referenced resource gets an informational prompt whose two callbacks only
                    // close it, so nothing is deleted on this path.
                    var cannotDeleteMediaResourceWindow = new QuestionPromptPresenter();
                    cannotDeleteMediaResourceWindow.ShowDialog(
                        "Delete media resource",
                        $"Media resource {mr.Name} is used in a scene",
                        async () =>
                        {
                            cannotDeleteMediaResourceWindow.Close();
                            // Just close, don't delete
                        },
                        async () =>
                        {
                            cannotDeleteMediaResourceWindow.Close();
                            // Just cancel
                        },
                        false
                    );
                    return Task.CompletedTask;
                }

                var deleteMediaResourceWindow = new QuestionPromptPresenter();
                deleteMediaResourceWindow.ShowDialog(
                    "Delete media resource",
                    $"Are you sure to delete the media resource {mr.Name}?",
                    async () =>
                    {
                        // Clears any message left by an earlier confirm attempt before checking
                        // again.
                        deleteMediaResourceWindow.QuestionPromptViewModel.ValidationMessage = string.Empty;

                        // Usage is checked again at confirm time. If a scene references the
                        // resource now, the prompt stays open, shows the message, and nothing is
                        // deleted.
                        if (MediaResourceIsUsedInScene(mr.Id))
                        {
                            deleteMediaResourceWindow.QuestionPromptViewModel.ValidationMessage = "Media resource is used in a scene";
                            return;
                        }

                        // The order is delete, close the prompt, then reload, so the card
                        // disappears and the count drops.
                        MediaResourceStore.DeleteMediaResourceById(mr.Id);

                        deleteMediaResourceWindow.Close();
                        await LoadMediaResources();
                    },
                    () =>
                    {
                        deleteMediaResourceWindow.Close();
                        return Task.CompletedTask;
                        // Just cancel
                    });


                return Task.CompletedTask;
            }))).ToList();

        // Set after the list is built. For example, five stored resources give a count of 5 and
        // the title "Media Resources (5)".
        MediaResourcesCount = MediaResources.Count;
    }

    /// <summary>
    /// Scene cards use the placeholder background path as their image, which is null when a scene
    /// has no background. Unlike media resources, scene deletion has no usage check.
    /// </summary>
    private async Task LoadScenes()
    {
        Scenes = SceneStore.GetAllScenes()
            .Select(s => new SceneCardModel(s.Id, s.Name, s.Placeholder.Background?.Path,
                new AsyncCommand(_ =>
                {
                    // onEdit
                    var sceneEdit = new SceneEdit(s.Id, async () => { await LoadScenes(); });
                    sceneEdit.ShowDialog();
                    return Task.CompletedTask;
                }), new AsyncCommand(_ =>

                {
                    // onDelete
                    var deleteSceneWindow = new QuestionPromptPresenter();
                    deleteSceneWindow.ShowDialog(
                        "Delete scene",
                        $"Are you sure to delete the scene {s.Name}?",
                        async () =>
                        {
                            // Deletes, closes the prompt, then reloads so the card list and
                            // ScenesTitle update.
                            SceneStore.DeleteSceneById(s.Id);

                            deleteSceneWindow.Close();
                            await LoadScenes();
                        }, () =>
                        {
                            deleteSceneWindow.Close();
                            return Task.CompletedTask;
                            // Just cancel
                        });

                    return Task.CompletedTask;
                })))
            .ToList();
        ScenesCount = Scenes.Count;
    }

    /// <summary>
    /// Both loads start on the thread pool without being awaited. The lists stay null until each
    /// load finishes, and the two loads can complete in either order.
    /// </summary>
    public ScenesManagerViewModel()
    {
        Task.Run(LoadMediaResources);
        Task.Run(LoadScenes);
        // A null id opens the edit window for a new item. Its callback reloads the list once the
        // new item is saved.
        OpenMediaResourceEditWindow = new RelayCommand(_ =>
        {
            var mediaResourceEdit = new MediaResourceEdit(null, async () => { await LoadMediaResources(); });
            mediaResourceEdit.ShowDialog();
        });

        OpenSceneEditWindow = new RelayCommand(_ =>
        {
            var sceneEdit = new SceneEdit(null, async () => { await LoadScenes(); });
            sceneEdit.ShowDialog();
        });
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns the value and notifies only when Equals reports a difference. Returns true when the
    /// field changed.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
