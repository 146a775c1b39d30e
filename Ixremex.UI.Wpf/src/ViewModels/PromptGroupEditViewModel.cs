/*
 * Backs a window that creates or renames a decision group in DecisionStore. Passing a group id to
 * the constructor selects edit mode and loads that group's id and name at once. Save builds a
 * DecisionGroup from the current Name, writes it to the store, closes the view, then awaits the
 * optional callback.
 */
using Ixremex.Application.Stores.Decisions;
using Ixremex.UI.Wpf.Abstraction;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class PromptGroupEditViewModel
    {
        /// <summary>
        /// Set only in the constructor; it drives the title, the id used on save, and whether
        /// stored decisions are reused.
        /// </summary>
        private readonly bool _isEditMode;

        // Public properties to access from XAML
        public Guid? Id { get; set; } = null;
        public string Name { get; set; }
        public System.Windows.Input.ICommand Save { get; }

        // Event to close the window
        public event Action RequestClose;
        public string WindowTitle
        {
            get
            {
                return _isEditMode ? $"Update decision group {Name}" : "Create new decision group";
            }
        }

        public PromptGroupEditViewModel(
            Action requestClose, Guid? promptGroupId = null, Func<Task> afterSaveSuccess = null)
        {
            RequestClose = requestClose;

            if (promptGroupId.HasValue)
            {
                _isEditMode = true;
                // Loaded before the constructor returns: this view model raises no change
                // notification, so the view only sees values set before it binds.
                LoadPromptGroup(promptGroupId);
            }
            else
            {
                _isEditMode = false;
            }

            Save = new AsyncCommand(async args =>
            {
                // In edit mode the decisions are re-read from the store at save time, so renaming
                // keeps them; a new group starts empty.
                var decisions = _isEditMode ? DecisionStore.GetDecisionGroupById(promptGroupId.Value).Decisions : new List<Decision>();

                var group = new DecisionGroup()
                {
                    Id = _isEditMode ? Id.Value : Guid.NewGuid(),
                    Name = this.Name,
                    Decisions = decisions
                };

                if (_isEditMode)
                {
                    DecisionStore.AddOrUpdateDecisionGroup(group);
                }
                else
                {
                    DecisionStore.AddOrUpdateDecisionGroup(group);
                }
                this.CloseView();
                // The callback runs only after the view has been asked to close.
                if (afterSaveSuccess != null && afterSaveSuccess.GetInvocationList().Length != 0)
                {
                    await afterSaveSuccess();
                }
            }, null);
        }

        public void LoadPromptGroup(Guid? promptGroupId = null)
        {
            // Needs a non-null id: the default null makes .Value throw InvalidOperationException.
            var decisionGroup = DecisionStore.GetDecisionGroupById(promptGroupId.Value);
            Id = decisionGroup.Id;
            Name = decisionGroup.Name;
        }

        private void CloseView()
        {
            if (RequestClose != null && RequestClose.GetInvocationList().Length > 0)
            {
                RequestClose();
            }
        }
    }
}
