/*
 * Backs the translations page, a list of cards each showing a translation set's name and language
 * with edit and delete commands. The constructor keeps the service container, creates the add
 * command and starts a background load. Adding, editing and deleting all end by calling
 * LoadTranslations, which replaces the Translations sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LightInject;
using Ixremex.Application.Providers;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.ViewModels.Controls.Translations;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class TranslationsViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private IEnumerable<TranslationsCardViewModel> _translations;
    private readonly IServiceContainer _services;

    /// <summary>
    /// The private setter notifies on every reload, and only LoadTranslations assigns it.
    /// </summary>
    public IEnumerable<TranslationsCardViewModel> Translations
    {
        get => _translations;
        private set
        {
            _translations = value;
            OnPropertyChanged();
        }
    }

    public ICommand OpenAddTranslations { get; }

    /// <summary>
    /// This constructor leaves OpenAddTranslations null and starts no load.
    /// </summary>
    private TranslationsViewModel()
    {
    }

    public TranslationsViewModel(IServiceContainer services)
    {
        _services = services;

        // A null id opens the edit window to create a translation set. Its callback reloads the
        // list.
        OpenAddTranslations = new RelayCommand(args =>
        {
            var translationEdit = new TranslationsEdit(null, async () => { await LoadTranslations(); });
            translationEdit.ShowDialog();
        });

        // Translations stays null until this background load finishes.
        Task.Run(LoadTranslations);
    }

    private async Task LoadTranslations()
    {
        // ToList fixes the fetched entities for this load. The Select below is still deferred, so
        // enumerating Translations again builds new card view models and commands.
        var translationsEntities = TranslationsProvider.GetAll().ToList();

        Translations = translationsEntities.Select(t => new TranslationsCardViewModel(
            t.Id,
            t.Name,
            t.Language,
            openTranslationsEdit: new AsyncCommand(o =>
            {
                // The edit window receives this set's id and a reload callback so the card
                // reflects saved changes.
                var editWindow = new TranslationsEdit(t.Id, async () => { await LoadTranslations(); });
                editWindow.ShowDialog();
                return Task.CompletedTask;
            }),
            deleteTranslations: new AsyncCommand(o =>
            {
                var deleteTranslationsPrompt = new QuestionPromptPresenter();
                deleteTranslationsPrompt.ShowDialog("Delete translations",
                    $"Are you sure to delete the translations {t.Name}?", async () =>
                    {
                        // Deletes, closes the prompt, then reloads so the removed card disappears.
                        TranslationsProvider.DeleteById(t.Id);
                        deleteTranslationsPrompt.Close();

                        await LoadTranslations();
                    }, () =>
                    {
                        deleteTranslationsPrompt.Close();
                        return Task.CompletedTask;
                    });

                return Task.CompletedTask;
            })));
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns and notifies only when the value differs by Equals. Returns false and raises nothing
    /// otherwise.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
