/*
 * Backs the window that creates or edits a decision inside a decision group held by DecisionStore.
 * The outcome fields and the two background brushes are bound properties, and turning
 * OutcomeByTeamEnabled on clears OverturnedOutcome and hides its field. In edit mode the stored
 * decision is loaded through the current dispatcher after the constructor returns, and its stored
 * colour strings are turned into brushes. Save turns the brushes back into colour strings and
 * writes the decision into the group with AddOrUpdateDecisionInGroup. It then closes the window
 * and awaits the optional afterSaveSuccess callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ixremex.Application.Stores.Decisions;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class PromptEditViewModel : INotifyPropertyChanged
    {
        private SolidColorBrush _successfulDecisionBackgroundColor;

        public SolidColorBrush SuccessfulDecisionBackgroundColor
        {
            get { return _successfulDecisionBackgroundColor; }
            set
            {
                // Compared by reference, so a new brush of the same colour still counts as a
                // change and raises the event.
                if (_successfulDecisionBackgroundColor != value)
                {
                    _successfulDecisionBackgroundColor = value;
                    OnPropertyChanged(nameof(SuccessfulDecisionBackgroundColor));
                }
            }
        }

        private SolidColorBrush _unsuccessfulDecisionBackgroundColor;

        public SolidColorBrush UnsuccessfulDecisionBackgroundColor
        {
            get { return _unsuccessfulDecisionBackgroundColor; }
            set
            {
                if (_unsuccessfulDecisionBackgroundColor != value)
                {
                    _unsuccessfulDecisionBackgroundColor = value;
                    OnPropertyChanged(nameof(UnsuccessfulDecisionBackgroundColor));
                }
            }
        }

        private bool _outcomeByTeamEnabled;

        public bool OutcomeByTeamEnabled
        {
            get => _outcomeByTeamEnabled;
            set
            {
                // An unchanged value returns here, so setting true again does not clear
                // OverturnedOutcome a second time.
                if (value == _outcomeByTeamEnabled) return;
                _outcomeByTeamEnabled = value;
                OnPropertyChanged(nameof(OutcomeByTeamEnabled));
                // Only switching on clears OverturnedOutcome, and switching off shows the
                // now-empty field again. The visibility change is raised in both cases because
                // OverturnedOutcomeVisibility is derived from this flag.
                if (_outcomeByTeamEnabled == true)
                {
                    OverturnedOutcome = string.Empty;
                }
                OnPropertyChanged(nameof(OverturnedOutcomeVisibility));
            }
        }

        private string _callUnderReview;

        public string CallUnderReview
        {
            get => _callUnderReview;
            set
            {
                if (value == _callUnderReview) return;
                _callUnderReview = value;
                OnPropertyChanged(nameof(CallUnderReview));
            }
        }

        private string _confirmedOutcome;

        public string ConfirmedOutcome
        {
            get => _confirmedOutcome;
            set
            {
                if (value == _confirmedOutcome) return;
                _confirmedOutcome = value;
                OnPropertyChanged(nameof(ConfirmedOutcome));
            }
        }

        private string _overturnedOutcome;

        public string OverturnedOutcome
        {
            get => _overturnedOutcome;
            set
            {
                if (value == _overturnedOutcome) return;
                _overturnedOutcome = value;
                OnPropertyChanged(nameof(OverturnedOutcome));
            }
        }

        public Visibility OverturnedOutcomeVisibility
        {
            // Hidden, unlike Collapsed, keeps the field's layout space, so the window's layout
            // does not shift when the flag toggles.
            get => OutcomeByTeamEnabled == false ? Visibility.Visible : Visibility.Hidden;
        }


        public ICommand Save { get; private set; }

        #region Window events

        public event Action RequestClose;

        #endregion

        private readonly bool _isEditMode;

        public string WindowTitle
        {
            // Shows "Update decision " with nothing after it until LoadPrompt sets CallUnderReview
            // and raises this property.
            get { return !_isEditMode ? "Create new decision" : "Update decision " + CallUnderReview; }
        }

        public PromptEditViewModel(Action requestClose, Guid promptGroupId, Guid? promptId = null, Func<Task> afterSaveSuccess = null)
        {
            if (promptId != null)
            {
                _isEditMode = true;
                // InvokeAsync queues the load on the current thread's dispatcher, so the fields
                // fill only after the constructor returns and the dispatcher runs the work. The
                // returned operation is discarded, so nothing here waits on the load or sees its
                // exceptions.
                var _ = Dispatcher.CurrentDispatcher.InvokeAsync(async () => { await LoadPrompt(promptGroupId, promptId.Value); });
            }
            else
            {
                _isEditMode = false;
            }

            RequestClose = requestClose;
            Save = new AsyncCommand(async args =>
            {
                // In edit mode the Id comes from the promptId captured by this lambda, not from
                // loaded state. Color.ToString gives the #AARRGGBB text that LoadPrompt parses
                // back, and a null brush, as in a new decision with no colour picked, falls back
                // to the fixed string #FF37444C.
                var prompt = new Decision()
                {
                    Id = _isEditMode ? promptId.Value : Guid.NewGuid(),
                    OutcomeByTeamEnabled = OutcomeByTeamEnabled,
                    CallUnderReview = CallUnderReview,
                    ConfirmedOutcome = ConfirmedOutcome,
                    SuccessfulDecisionBackgroundColor = SuccessfulDecisionBackgroundColor?.Color.ToString() ?? "#FF37444C",
                    OverturnedOutcome = OverturnedOutcome,
                    UnsuccessfulDecisionBackgroundColor = UnsuccessfulDecisionBackgroundColor?.Color.ToString() ?? "#FF37444C",
                };

                // Both branches make the same call, so only the Id chosen above differs between
                // create and edit.
                if (_isEditMode)
                {
                    DecisionStore.AddOrUpdateDecisionInGroup(promptGroupId, prompt);
                }
                else
                {
                    DecisionStore.AddOrUpdateDecisionInGroup(promptGroupId, prompt);
                }

                CloseView();

                // With no callback, ?. yields null and null > 0 is false, so the await is skipped.
                if (afterSaveSuccess?.GetInvocationList().Length > 0)
                {
                    await afterSaveSuccess.Invoke();
                }
            });
        }

        /// <summary>
        /// Contains no await, so once the dispatcher starts it, it runs straight through on that
        /// thread.
        /// </summary>
        private async Task LoadPrompt(Guid promptGroupId, Guid promptId)
        {
            // First throws if the group holds no decision with this id.
            var prompt = DecisionStore.GetDecisionGroupById(promptGroupId).Decisions.First(p => p.Id == promptId);
            CallUnderReview = prompt.CallUnderReview;
            OnPropertyChanged(nameof(WindowTitle));
            // Set before OverturnedOutcome because setting the flag to true clears that field; in
            // the other order the loaded text would be wiped.
            OutcomeByTeamEnabled = prompt.OutcomeByTeamEnabled;
            ConfirmedOutcome = prompt.ConfirmedOutcome;
            OverturnedOutcome = prompt.OverturnedOutcome;
            // Parses stored strings such as #FF37444C back into brushes; a stored string that
            // can't be read as a colour makes this line throw.
            SuccessfulDecisionBackgroundColor =
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(prompt.SuccessfulDecisionBackgroundColor));
            UnsuccessfulDecisionBackgroundColor =
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(prompt.UnsuccessfulDecisionBackgroundColor));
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
