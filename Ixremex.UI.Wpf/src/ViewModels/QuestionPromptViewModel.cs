/*
 * Holds the text, button labels and commands for a question dialog with a positive and an optional
 * negative button, and swaps the buttons for a loader while work runs. The constructor fixes the
 * title, message, labels, commands and whether the negative button shows. Only ButtonsVisibility,
 * LoaderVisibility and ValidationMessage change afterwards with notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class QuestionPromptViewModel : INotifyPropertyChanged
    {
        public string Title { get; }
        public string Message { get; }
        public string PositiveButtonText { get; }
        public string CancelButtonText { get; }
        /// <summary>
        /// Plain auto-properties with no change notification, so a view bound to them won't refresh
        /// when code sets them.
        /// </summary>
        public bool PositiveButtonSelected { get; set; }
        public bool NegativeButtonSelected { get; set; }
        /// <summary>
        /// Set once from showNegativeActionButton; Collapsed removes the button along with its
        /// space.
        /// </summary>
        public Visibility NegativeActionButtonVisibility { get; }

        /// <summary>
        /// With no initializer it starts at the enum default, Visible, while the loader starts
        /// Collapsed, so the buttons show until ShowLoader runs.
        /// </summary>
        private Visibility _buttonsVisibility;

        public Visibility ButtonsVisibility
        {
            get => _buttonsVisibility;
            set
            {
                _buttonsVisibility = value;
                OnPropertyChanged(nameof(ButtonsVisibility));
            }
        }

        private Visibility _loaderVisibility = Visibility.Collapsed;

        public Visibility LoaderVisibility
        {
            get => _loaderVisibility;
            set
            {
                _loaderVisibility = value;
                OnPropertyChanged(nameof(LoaderVisibility));
            }
        }

        public AsyncCommand PositiveChoice { get; }
        public AsyncCommand NegativeChoice { get; }
        /// <summary>
        /// Hides the buttons and shows the loader; nothing in this class swaps them back, so they
        /// stay that way unless the properties are set directly.
        /// </summary>
        public void ShowLoader()
        {
            ButtonsVisibility = Visibility.Collapsed;
            LoaderVisibility = Visibility.Visible;
        }

        private string _validationMessage;

        public string ValidationMessage
        {
            get => _validationMessage;
            set
            {
                // An unchanged text returns here, so setting the same message twice raises only
                // one notification.
                if (value == _validationMessage) return;
                _validationMessage = value;
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }

        /// <summary>
        /// The defaults give a "Yes"/"Cancel" dialog with the negative button shown. The commands
        /// are stored as passed and are not wrapped.
        /// </summary>
        public QuestionPromptViewModel(string title, string message, AsyncCommand positiveChoice,
            AsyncCommand negativeChoice, string positiveButtonText = "Yes", string cancelButtonText = "Cancel",
            bool showNegativeActionButton = true)
        {
            Title = title;
            Message = message;
            PositiveChoice = positiveChoice;
            NegativeChoice = negativeChoice;
            PositiveButtonText = positiveButtonText;
            CancelButtonText = cancelButtonText;
            NegativeActionButtonVisibility =
                showNegativeActionButton ? Visibility.Visible : Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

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
