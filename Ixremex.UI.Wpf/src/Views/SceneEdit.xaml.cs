/*
 * Editing window for a scene whose view model receives Close, the optional scene id and the
 * optional afterSaveSuccess callback.
 */
using Ixremex.UI.Wpf.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Interaction logic for SceneEdit.xaml
/// </summary>
public partial class SceneEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private SceneEdit() { }

    public SceneEdit(Guid? sceneId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        DataContext = new SceneEditViewModel(Close, sceneId, afterSaveSuccess);
    }

    private void VideoPreview_MediaEnded(object sender, RoutedEventArgs e)
    {
        // Resetting the position to zero before Play restarts the clip each time it ends, so the
        // preview loops.
        VideoPreview.Position = TimeSpan.Zero;
        VideoPreview.Play();
    }
}
