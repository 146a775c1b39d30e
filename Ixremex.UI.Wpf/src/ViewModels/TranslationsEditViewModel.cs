/*
 * Backs a dialog that creates or edits one named set of on-screen texts for a language. Passing an
 * id switches to edit mode, and the constructor then fills every text property from
 * TranslationsProvider. Save copies the name, language and the three challenge texts into a new
 * TranslationsEntity, writes it through TranslationsProvider.AddOrUpdate, closes the view and then
 * awaits the caller's after-save callback. Each text property raises PropertyChanged on every
 * assignment, so values loaded in edit mode appear in the bound fields.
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
    public class TranslationsEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by LoadTranslations; Save reads it in edit mode, and .Value throws if it was
        /// never loaded.
        /// </summary>
        public Guid? TranslationsId { get; set; }
        #region UI bound properties
        private string _name;
        private string _language;

        private string _placeholderChallengeInProgress;
        private string _challengeOutcomeSuccessful;
        private string _challengeOutcomeUnsuccessful;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Language
        {
            get => _language;
            set
            {
                _language = value;
                OnPropertyChanged();
            }
        }

        public string PlaceholderChallengeInProgress
        {
            get => _placeholderChallengeInProgress;
            set
            {
                _placeholderChallengeInProgress = value;
                OnPropertyChanged();
            }
        }

        public string ChallengeOutcomeSuccessful
        {
            get => _challengeOutcomeSuccessful;
            set
            {
                _challengeOutcomeSuccessful = value;
                OnPropertyChanged();
            }
        }

        public string ChallengeOutcomeUnsuccessful
        {
            get => _challengeOutcomeUnsuccessful;
            set
            {
                _challengeOutcomeUnsuccessful = value;
                OnPropertyChanged();
            }
        }

        public ICommand Save { get; private set; }


        #endregion

        #region ViewModel state
        private bool _isEditMode;
        public event Action RequestClose;

        /// <summary>
        /// Computed from Name and the mode without its own notification; LoadTranslations raises it
        /// once Name is filled, so the edit title shows the loaded name.
        /// </summary>
        public string WindowTitle =>
            !_isEditMode
                ? "Create new translations"
                : $"Update translations {Name}";


        #endregion

        /// <summary>
        /// Keeps the view model from being built without the close callback the public constructor
        /// takes.
        /// </summary>
        private TranslationsEditViewModel() { }

        public TranslationsEditViewModel(
            Action requestClose,
            Guid? translationsId = null,
            Func<Task> afterSaveSuccess = null)
        {
            // In edit mode the texts load before the constructor returns, so Save finds
            // TranslationsId set. An exception in the load stays in the returned task and
            // reaches the app's error log.
            if (translationsId != null)
            {
                _isEditMode = true;
                _ = LoadTranslations(translationsId, afterSaveSuccess);
            }
            else
            {
                _isEditMode = false;
            }

            RequestClose = requestClose;

            Save = new AsyncCommand(async args =>
            {
                // A fresh entity is built on each Save: edit mode keeps the loaded id so the
                // existing record is overwritten, while create mode mints a new Guid. Fields the
                // user never filled are written as null.
                var translations = new TranslationsEntity
                {
                    Id = _isEditMode ? TranslationsId.Value : Guid.NewGuid(),
                    Name = Name,
                    Language = Language,
                    PlaceholderChallengeInProgress = PlaceholderChallengeInProgress,
                    ChallengeOutcomeSuccessful = ChallengeOutcomeSuccessful,
                    ChallengeOutcomeUnsuccessful = ChallengeOutcomeUnsuccessful,
                };

                if (_isEditMode)
                {
                    TranslationsProvider.AddOrUpdate(translations);
                }
                else
                {
                    TranslationsProvider.AddOrUpdate(translations);
                }

                // Closing comes before the callback, so the dialog is gone before the caller's
                // follow-up work, such as reloading a list, is awaited.
                CloseView();
                if (afterSaveSuccess != null && afterSaveSuccess.GetInvocationList().Length > 0)
                {
                    await afterSaveSuccess();
                }
            });

        }


        /// <summary>
        /// Has no await, so it finishes synchronously; translationsId must be non-null, since
        /// .Value throws on null.
        /// </summary>
        public async Task LoadTranslations(
            Guid? translationsId = null,
            Func<Task> afterSaveSuccess = null)
        {
            var translations = TranslationsProvider.GetById(translationsId.Value);

            TranslationsId = translations.Id;
            Name = translations.Name;
            // Raised right after Name so the title switches from its empty-name form to the loaded
            // name.
            OnPropertyChanged(nameof(WindowTitle));

            Language = translations.Language;

            PlaceholderChallengeInProgress = translations.PlaceholderChallengeInProgress;
            ChallengeOutcomeSuccessful = translations.ChallengeOutcomeSuccessful;
            ChallengeOutcomeUnsuccessful = translations.ChallengeOutcomeUnsuccessful;

        }

        /// <summary>
        /// Invokes the close request only when a handler is attached.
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
