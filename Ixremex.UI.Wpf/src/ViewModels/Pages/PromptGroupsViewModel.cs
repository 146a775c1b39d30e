/*
 * Drives the decision-groups page, with group cards on one side and the decisions of the selected
 * group on the other, both read from DecisionStore. LoadPromptGroups rebuilds the group cards,
 * then opens the first one, or resets the selection when there are none. OpenPromptGroup marks the
 * chosen card active, loads its decisions through LoadPromptsForGroup and records the choice in
 * _selectedGroupId, which the add and per-decision commands read when they run. Each add, edit and
 * delete path reloads the affected list from the store.
 */
using Ixremex.Application.Stores.Decisions;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.ViewModels.Controls.Prompts;
using Ixremex.UI.Wpf.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Pages
{
    public class PromptGroupsViewModel : INotifyPropertyChanged
    {
        private string _selectedGroupName;
        /// <summary>
        /// This is null while no group is open. OpenPromptGroup sets it, and LoadPromptGroups
        /// clears it when the store has no groups.
        /// </summary>
        private Guid? _selectedGroupId;
        private Visibility _addPromptToGroupVisibility;
        /// <summary>
        /// This is a materialized List, built by the ToList in LoadPromptGroups, so OpenPromptGroup
        /// can index it and set IsActive on the same card instances that the view shows.
        /// </summary>
        private List<PromptGroupCardViewModel> _promptGroups;
        private IEnumerable<PromptCardViewModel> _currentGroupPrompts;

        public string SelectedGroupName 
        {
            // A null or empty name falls back to the plain heading "Decisions", which is why
            // LoadPromptGroups resets the heading by assigning null.
            get => string.IsNullOrEmpty(_selectedGroupName) ? "Decisions" : _selectedGroupName;
            set
            {
                _selectedGroupName = value;
                OnPropertyChanged(nameof(SelectedGroupName));
            }
        }

        public Visibility AddPromptToGroupVisibility
        {
            get => _addPromptToGroupVisibility;
            private set
            { 
                _addPromptToGroupVisibility = value;
                OnPropertyChanged(nameof(AddPromptToGroupVisibility));
            }
        }

        public List<PromptGroupCardViewModel> PromptGroups
        {
            get => _promptGroups;
            set
            {
                _promptGroups = value;
                OnPropertyChanged(nameof(PromptGroups));
            }
        }

        public IEnumerable<PromptCardViewModel> CurrentGroupPrompts
        {
            get => _currentGroupPrompts;
            set
            {
                _currentGroupPrompts = value;
                OnPropertyChanged(nameof(CurrentGroupPrompts));
            }
        }

        public ICommand AddPromptGroup { get; }

        public ICommand AddPromptToGroup { get; }

        public PromptGroupsViewModel()
        {
            // The button stays hidden until a group is opened, because adding a decision needs a
            // selected group.
            AddPromptToGroupVisibility = Visibility.Hidden;

            AddPromptGroup = new RelayCommand((args) =>
            {
                var editWindow = new PromptGroupEdit(null, async () =>
                {
                    await this.LoadPromptGroups();
                });

                editWindow.ShowDialog();
            });

            AddPromptToGroup = new RelayCommand((args) =>
            {
                // This guard makes the command do nothing while no group is open; without it,
                // _selectedGroupId.Value would throw InvalidOperationException.
                if (!_selectedGroupId.HasValue)
                    return;

                // The window receives the owning group id and null in place of a decision id, and
                // its callback reloads that group's decisions.
                var editWindow = new PromptEdit(_selectedGroupId.Value, null, async () =>
                {
                    await LoadPromptsForGroup(_selectedGroupId.Value);
                });

                editWindow.ShowDialog();
            });

            // Loading starts on the thread pool and is not awaited, so PromptGroups and
            // CurrentGroupPrompts stay null until the first load assigns them.
            _ = Task.Run(LoadPromptGroups);
        }

        public async Task LoadPromptGroups()
        {
            var decisionGroups = DecisionStore.GetAllDecisionGroups();

            PromptGroups = decisionGroups.Select(promptGroup =>
            {
                return new PromptGroupCardViewModel(promptGroup.Id,
                    promptGroup.Name,
                    new AsyncCommand(async args =>
                    {
                        await OpenPromptGroup(promptGroup.Id);
                    }),
                    new AsyncCommand((args) =>
                    {
                        var deletePromptGroupWindow = new QuestionPromptPresenter();
                        deletePromptGroupWindow.ShowDialog("Delete decision group", $"Are you sure to delete the decision group {promptGroup.Name}?", async () =>
                        {
                            DecisionStore.DeleteDecisionGroupById(promptGroup.Id);
                            // The decisions are cleared before the reload so the deleted group's
                            // decisions disappear even when no group is left to open afterwards.
                            CurrentGroupPrompts = new List<PromptCardViewModel>();
                            deletePromptGroupWindow.Close();
                            await LoadPromptGroups();                           
                        }, () =>
                        {
                            deletePromptGroupWindow.Close();
                            return Task.CompletedTask;
                        }, true);

                        return Task.CompletedTask;
                    }),
                    new AsyncCommand(args =>
                    {
                        var editWindow = new PromptGroupEdit(promptGroup.Id, async () =>
                        {
                            // Reloading opens the first group, so the edited group is opened again
                            // afterwards to keep it selected.
                            await this.LoadPromptGroups();
                            await this.OpenPromptGroup(promptGroup.Id);
                        });

                        editWindow.ShowDialog();
                        return Task.CompletedTask;
                    })
                );
            }).ToList();

            // For example, with groups A, B and C, group A is opened; with no groups, the
            // selection is reset and the add-decision button is hidden.
            if (PromptGroups.Any())
            {
                await OpenPromptGroup(PromptGroups.First().Id);
            } else
            {
                AddPromptToGroupVisibility = Visibility.Hidden;
                _selectedGroupId = null;
                SelectedGroupName = null;
            }
        }

        private async Task OpenPromptGroup(Guid promptGroupId)
        {
            // Every card is visited, so opening B among A, B and C leaves A inactive, B active and
            // C inactive. An id that is not in the list leaves all cards inactive and
            // _selectedGroupId unchanged.
            for (int i = 0; i < PromptGroups.Count; i++)
            {
                if (PromptGroups[i].Id == promptGroupId)
                {
                    PromptGroups[i].IsActive = true;
                    // The decisions load before _selectedGroupId changes, but their edit command
                    // and delete reload read _selectedGroupId only when they run, so a later click
                    // sees this group's id.
                    await LoadPromptsForGroup(promptGroupId);

                    _selectedGroupId = PromptGroups[i].Id;
                    SelectedGroupName = $"Decisions for {PromptGroups[i].Name}";
                    AddPromptToGroupVisibility = Visibility.Visible;
                } else
                {
                    PromptGroups[i].IsActive = false;
                }
            }
        }

        private async Task LoadPromptsForGroup(Guid promptGroupId)
        {
            var decisionGroup = DecisionStore.GetDecisionGroupById(promptGroupId);

            // Each decision becomes a card holding its id, its CallUnderReview text, an edit
            // command and a delete command that asks for confirmation first.
            CurrentGroupPrompts = decisionGroup.Decisions.Select(prompt => new PromptCardViewModel(prompt.Id, prompt.CallUnderReview, 
                new RelayCommand(args =>
                {
                    var editWindow = new PromptEdit(_selectedGroupId.Value, prompt.Id, async () =>
                    {
                        await LoadPromptsForGroup(_selectedGroupId.Value);
                    });

                    editWindow.ShowDialog();
                }),
                new RelayCommand((args) =>
                {
                    var deletePromptWindow = new QuestionPromptPresenter();
                    deletePromptWindow.ShowDialog("Delete decision", $"Are you sure to delete the decision {prompt.CallUnderReview}?",
                        async () =>
                        {
                            // Confirming removes the decision from its group, closes the prompt
                            // and reloads the decisions, while cancelling only closes the prompt.
                            DecisionStore.DeleteDecisionInGroup(promptGroupId, prompt.Id);
                            deletePromptWindow.Close();
                            await LoadPromptsForGroup(_selectedGroupId.Value);
                        },
                        () =>
                        {
                            deletePromptWindow.Close();
                            return Task.CompletedTask;
                        }, 
                        true);
                })
            ));
        }

        #region Observables
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the value
        /// unchanged; otherwise it stores the value and notifies under the caller's member name.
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
