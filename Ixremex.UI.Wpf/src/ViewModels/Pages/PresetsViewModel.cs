/*
 * Backs the presets page by loading every preset from PresetProvider and wrapping each one in a
 * PresetCardViewModel that carries its own delete and edit commands. The cards are exposed through
 * Presets, whose setter raises PropertyChanged. Adding, editing and deleting each reload the list
 * through LoadPresets, so after a change the list is rebuilt from the provider rather than patched
 * in place.
 */
using LightInject;
using Ixremex.Application.Providers;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.ViewModels.Controls.Presets;
using Ixremex.UI.Wpf.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Pages
{
    public class PresetsViewModel : INotifyPropertyChanged
    {
        private IEnumerable<PresetCardViewModel> _presets;
        private readonly IServiceContainer _services;

        /// <summary>
        /// Views are notified by replacing the whole sequence, not by changing it, and the private
        /// setter leaves LoadPresets as the only place that swaps it.
        /// </summary>
        public IEnumerable<PresetCardViewModel> Presets
        {
            get => _presets;
            private set
            {
                _presets = value;
                OnPropertyChanged(nameof(Presets));
            }
        }

        public ICommand OpenAddPreset { get; }

        private PresetsViewModel()
        {
        }

        public PresetsViewModel(IServiceContainer services)
        {
            this._services = services;

            // Null takes the place of a preset id here, and the callback handed to the window
            // reloads the list.
            OpenAddPreset = new RelayCommand((args) =>
            {
                var editWindow = new PresetEdit(null, async () =>
                {
                    await LoadPresets();
                });

                editWindow.ShowDialog();
            });

            // Loading starts on the thread pool and is not awaited, so the constructor returns
            // first and Presets stays null until LoadPresets assigns it.
            _ = Task.Run(LoadPresets);
        }

        public async Task LoadPresets()
        {
            var presets = PresetProvider.GetAll();

            // No ToList follows the Select, so the cards are created when the bound view
            // enumerates Presets, and each card captures its own preset for the commands below.
            Presets = presets.Select(preset =>
            {
                return new PresetCardViewModel(
                     preset.Id,
                     preset.Name,
                     preset.FrameWidth,
                     preset.FrameHeight,
                     preset.Fps,
                     new AsyncCommand(args =>
                     {
                         var deletePresetPrompt = new Presenters.QuestionPromptPresenter();
                         // Confirming deletes the preset by id, closes the prompt and then
                         // reloads, while cancelling only closes the prompt.
                         deletePresetPrompt.ShowDialog("Delete preset", $"Are you sure to delete the preset {preset.Name}?", async () =>
                         {
                             PresetProvider.DeleteById(preset.Id);
                             deletePresetPrompt.Close();
                             await LoadPresets();
                         }, () =>
                         {
                             deletePresetPrompt.Close();
                             return Task.CompletedTask;
                         }, true);

                         return Task.CompletedTask;
                     }),
                     new AsyncCommand(args =>
                     {
                         // This command passes the preset's id where the add command passes null.
                         var editWindow = new PresetEdit(preset.Id, async () =>
                         {
                             await this.LoadPresets();
                         });

                         editWindow.ShowDialog();
                         return Task.CompletedTask;
                     })
                );
            });
        }

        #region Observables
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the value
        /// unchanged.
        /// </summary>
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
