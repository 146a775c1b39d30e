/*
 * Holds one prompt group card: an id, a name and three caller-supplied commands fixed at
 * construction, plus an IsActive flag that drives a Visibility value. Setting IsActive maps true
 * to Visible and false to Hidden and announces the Visibility change. The second partial part
 * supplies PropertyChanged and an equality-guarded setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Controls.Prompts
{
    public partial class PromptGroupCardViewModel : INotifyPropertyChanged
    {
        private bool _isActive;

        public Guid Id { get; }

        public string Name { get; }

        public Visibility Visibility { get; private set; }

        /// <summary>
        /// Every set stores the value and recomputes Visibility, even when the value is unchanged.
        /// It raises PropertyChanged for Visibility only, not for IsActive.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;

                if (_isActive)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }

                OnPropertyChanged(nameof(Visibility));
            }
        }

        public ICommand OpenPromptGroup { get; }
        public ICommand DeletePromptGroup { get; }
        public ICommand EditPromptGroup { get; }

        private PromptGroupCardViewModel() { }

        public PromptGroupCardViewModel(
            Guid id,
            string name,
            ICommand openPromptGroup, 
            ICommand deletePromptGroup, 
            ICommand editPromptGroup)
        {
            Id = id;
            Name = name;
            // Cards start hidden, which matches the default IsActive value of false, until
            // IsActive is set to true.
            Visibility = Visibility.Hidden;
            OpenPromptGroup = openPromptGroup;
            DeletePromptGroup = deletePromptGroup;
            EditPromptGroup = editPromptGroup;
        }
    }

    public partial class PromptGroupCardViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the values
        /// equal. Otherwise it stores the value and notifies under the caller's member name.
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
