/*
 * Editing window for a media resource. The view model receives Close, the optional id and the
 * optional afterSaveSuccess callback.
 */
using Ixremex.UI.Wpf.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Ixremex.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for MediaResourceEdit.xaml
    /// </summary>
    public partial class MediaResourceEdit : Window
    {
        /// <summary>
        /// Empty Constructor for FluentInteractions
        /// </summary>
        private MediaResourceEdit() { }

        public MediaResourceEdit(Guid? mediaResourceId = null, Func<Task> afterSaveSuccess = null)
        {
            InitializeComponent();
            DataContext = new MediaResourceEditViewModel(Close, mediaResourceId, afterSaveSuccess);
        }

        private void VideoPreview_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and calling Play when the clip ends makes the preview loop.
            VideoPreview.Position = TimeSpan.Zero;
            VideoPreview.Play();
        }
    }
}
