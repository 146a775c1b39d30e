/*
 * Drives the stream window through a single view model. It shows or closes the window, switches
 * between stream and placeholder views, puts frames into the first or second pane, and shows
 * decision and challenge outcome texts. The two SetImageStream methods scale a rectangle given in
 * source-canvas coordinates to fit the current pane size. They also store their arguments, so the
 * constructor's size-change handler can redo the scaling whenever a pane reports a new size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.Scenes;
using Ixremex.UI.Wpf.Features.SplitScreen;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Presenters;

public class StreamPresenter : Abstraction.BasePresenter<Stream>
{
    private readonly StreamViewModel _viewModel;
    // The last geometry sent to each pane, scaled again when that pane reports a new size.
    private Action _rescaleStream1 = () => { };
    private Action _rescaleStream2 = () => { };

    public StreamPresenter(Scene scene)
    {
        // A null scene is replaced by Scene.Empty, so the view model always receives one.
        _viewModel = new StreamViewModel(scene ?? Scene.Empty);
        // The panes push their sizes only after layout, later than the geometry sent on show, and
        // again whenever the window is resized.
        _viewModel.PropertyChanged += (_, e) =>
        {
            // The rescale writes Width, Height, Left and Top or their Split versions. None of
            // those names is tested here, so rescaling does not trigger itself again.
            if (e.PropertyName is nameof(StreamViewModel.SingleGridWidth) or nameof(StreamViewModel.SingleGridHeight))
                _rescaleStream1();
            else if (e.PropertyName is nameof(StreamViewModel.SplitSingleGridWidth) or nameof(StreamViewModel.SplitSingleGridHeight))
                _rescaleStream2();
        };
    }

    public void SwitchSplitScreenMode(SplitScreenMode mode)
    {
        // Only SplitScreenMode.Two turns split screen on; every other mode turns it off.
        _viewModel.SplitScreenEnabled = mode == SplitScreenMode.Two;
    }

    public void SwitchToStreamView()
    {
        _viewModel.SwitchToStreamView();
    }

    public void SwitchToPlaceholderView()
    {
        _viewModel.SwitchToPlaceholderView();
    }

    public void ShowPlaceholderState()
    {
        _viewModel.ShowPlaceholderState();
    }

    public void HidePlaceholderState()
    {
        _viewModel.HidePlaceholderState();
    }

    public void DraftFrame(BitmapSource broadcastFrame, SplitPlayerTarget targetToPlay)
    {
        // A target other than First or Second is ignored and the frame is dropped.
        switch (targetToPlay)
        {
            case SplitPlayerTarget.First:
                _viewModel.BroadcastFrame = broadcastFrame;
                break;
            case SplitPlayerTarget.Second:
                _viewModel.BroadcastFrame2 = broadcastFrame;
                break;
        }
    }

    public void SetDecision(string decision, SolidColorBrush decisionBackground)
    {
        _viewModel.Decision = decision;
        _viewModel.DecisionBackground = decisionBackground;
    }

    public void HideChallengeOutcome()
    {
        _viewModel.ChallengeOutcomeVisibility = Visibility.Hidden;
        _viewModel.ChallengeOutcomeText = string.Empty;
        _viewModel.ChallengeOutcomeBackground = new SolidColorBrush(Colors.Transparent);
    }
    
    public void SetChallengeOutcome(string text, SolidColorBrush background)
    {
        _viewModel.ChallengeOutcomeVisibility = Visibility.Visible;
        _viewModel.ChallengeOutcomeText = text;
        _viewModel.ChallengeOutcomeBackground = background;
    }

    public void SetDecisionMakingStatus(string status)
    {
        _viewModel.DecisionMakingStatus = status;
    }
    
    public void SetSplitScreenEnabled(bool enabled)
    {
        _viewModel.SplitScreenEnabled = enabled;
    }

    public override void Show()
    {
        // Init runs before base.Show whenever there is no view or it is hidden, such as after
        // CloseIfOpen cleared View. A call while the window is visible does nothing.
        if (View == null || View.IsVisible == false)
        {
            Init(_viewModel);
            base.Show();
        }
    }

    public void CloseIfOpen()
    {
        if (View == null) return;

        View.Close();
        // Clearing View makes the next Show go through Init again and makes a second CloseIfOpen
        // return early.
        View = null;
    }

    public void SetImageStream1(double width, double height, double left, double top, double sourceCanvasWidth, double sourceCanvasHeight)
    {
        // The closure is stored before scaling, so a later pane resize replays this exact call
        // with the same source rectangle.
        _rescaleStream1 = () => SetImageStream1(width, height, left, top, sourceCanvasWidth, sourceCanvasHeight);
        double scaleX = _viewModel.SingleGridWidth / sourceCanvasWidth;
        double scaleY = _viewModel.SingleGridHeight / sourceCanvasHeight;
        // The smaller ratio fits the whole source canvas inside the pane and keeps its aspect
        // ratio. For example, a 1920x1080 canvas in a 960x720 pane gives scaleX 0.5 and scaleY
        // 0.667, so the scale is 0.5. A 400x200 rectangle at (100, 50) then becomes 200x100 at
        // (50, 25).
        double scale = Math.Min(scaleX, scaleY);
        
        _viewModel.Width = width * scale;
        _viewModel.Height = height * scale;
        _viewModel.Left = left * scale;
        _viewModel.Top = top * scale;
    }
    
    public void SetImageStream2(double width, double height, double left, double top, double sourceCanvasWidth, double sourceCanvasHeight)
    {
        // This uses the same scaling as SetImageStream1, but against the split pane's size and
        // into the Split properties, with its own stored replay.
        _rescaleStream2 = () => SetImageStream2(width, height, left, top, sourceCanvasWidth, sourceCanvasHeight);
        double scaleX = _viewModel.SplitSingleGridWidth / sourceCanvasWidth;
        double scaleY = _viewModel.SplitSingleGridHeight / sourceCanvasHeight;
        double scale = Math.Min(scaleX, scaleY);
        
        _viewModel.SplitWidth = width * scale;
        _viewModel.SplitHeight = height * scale;
        _viewModel.SplitLeft = left * scale;
        _viewModel.SplitTop = top * scale;
    }

    public void CleanDecision()
    {
        // Unlike HideChallengeOutcome, which sets a transparent brush, this sets the decision
        // background to null.
        _viewModel.Decision = string.Empty;
        _viewModel.DecisionMakingStatus = string.Empty;
        _viewModel.DecisionBackground = null;
    }
}
