/*
 * Forwards keyboard, resize, drag and closing events of the challenge board window to its
 * ChallengeBoardViewModel. The window-level handlers first check that DataContext is that view
 * model and do nothing otherwise. The drag handlers instead cast the thumb's own DataContext to a
 * FramePreviewViewModel. Closing is vetoed unless the end-match prompt returns a positive answer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.ViewModels.Controls.ChallengeBoard;

namespace Ixremex.UI.Wpf.Views;

public partial class ChallengeBoard : Window
{
    public ChallengeBoard() { InitializeComponent(); }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (DataContext is ChallengeBoardViewModel vm)
        {
            vm.KeyPressed.Execute(e.Key);
        }
    }

    private void Canvas_SizeChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ChallengeBoardViewModel vm)
        {
            return;
        }

        // The canvas is taken from e.Source rather than sender.
        var canvas = (Canvas)e.Source;

        var renderingCanvasWidth = canvas.ActualWidth;

        // Only the width is reported, and nothing is sent if no callback is set.
        vm.TimeAxis.ActualUiAxisWidthUpdated?.Invoke(renderingCanvasWidth);
    }

    private void PreviewCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is not ChallengeBoardViewModel vm)
        {
            return;
        }

        var renderingCanvasWidth = e.NewSize.Width;
        var renderingCanvasHeight = e.NewSize.Height;

        vm.UpdateCanvasActualSize(renderingCanvasWidth, renderingCanvasHeight);
    }

    /// <summary>
    /// With the layout unlocked, dragging a tile moves it and dragging its corner resizes it; save
    /// layout stores what these set.
    /// </summary>
    private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var preview = (FramePreviewViewModel)((Thumb)sender).DataContext;
        // The deltas are added with no bounds check.
        preview.CanvasLeft += e.HorizontalChange;
        preview.CanvasTop += e.VerticalChange;
    }

    private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var preview = (FramePreviewViewModel)((Thumb)sender).DataContext;
        // Size is clamped at 50: a width of 60 dragged by -30 becomes 50, not 30.
        preview.FrameWidth = Math.Max(preview.FrameWidth + e.HorizontalChange, 50);
        preview.FrameHeight = Math.Max(preview.FrameHeight + e.VerticalChange, 50);
    }

    private void ChallengeBoard_OnClosing(object sender, CancelEventArgs e)
    {
        // Cancelling first means an early return keeps the window open; only a positive answer
        // below lets it close.
        e.Cancel = true;

        if (DataContext is not ChallengeBoardViewModel vm)
        {
            return;
        }

        var result = vm.EndMatchProperly();

        if (result.QuestionPromptViewModel.PositiveButtonSelected)
        {
            e.Cancel = false;
        }
    }
}
