/*
 * Describes one prompt card: an identifier, a text value, and edit and delete commands supplied by
 * the caller and fixed at construction. The second partial part adds PropertyChanged support.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Controls.Prompts
{
    public partial class PromptCardViewModel : INotifyPropertyChanged
    {
        public Guid PromptId { get; }
        public string CallUnderReview { get; }

        public ICommand Edit { get; }
        public ICommand Delete { get; }

        private PromptCardViewModel() { }

        public PromptCardViewModel(Guid promptId, string callUnderReview, ICommand edit, ICommand delete)
        {
            PromptId = promptId;
            CallUnderReview = callUnderReview;
            Edit = edit;
            Delete = delete;
        }
    }

    public partial class PromptCardViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default and returns false without raising an
        /// event when the values are equal. Otherwise it assigns the value, raises PropertyChanged
        /// under the caller's member name and returns true.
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
