/*
 * Shows broadcast frames and team-selection prompts in a Broadcast view through a
 * BroadcastViewModel, which the constructor sets as the view's data context. Incoming frames are
 * routed by split-player target. The first frame for each target fixes that target's size, and
 * each frame then replaces the current image and goes on to the view model's stream presenter.
 * Prompt and split-screen calls only change view-model state. Show hands KeyPressedHandler to the
 * view, so a handler assigned while the view is visible does not reach it until the view is shown
 * again.
 */
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.Scenes;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Features.SplitScreen;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Ixremex.UI.Wpf.Presenters
{
    public sealed class BroadcastPresenter : BasePresenter<Broadcast>
    {
        public Action<Key> KeyPressedHandler { get; set; }
        private readonly BroadcastViewModel _viewModel;

        public BroadcastPresenter(Action<Key> keyPressedHandler, DecisionGroup decisionGroup, MatchInfoEntity matchInfo, Scene scene, TranslationsEntity translations)
        {
            _viewModel = new BroadcastViewModel(decisionGroup, matchInfo, scene, translations);
            View.DataContext = _viewModel;
            KeyPressedHandler = keyPressedHandler;
        }

        /// <summary>
        /// Width and height are copied only while they are still zero, so the first frame sets the
        /// size and later frames only swap the image. For example, a first frame of 1920x1080
        /// followed by one of 1280x720 keeps 1920x1080. A target that is neither First nor Second
        /// returns before the stream presenter is called.
        /// </summary>
        public async void DraftFrame(BitmapSource broadcastFrame, SplitPlayerTarget targetToPlay)
        {
            switch (targetToPlay)
            {
                case SplitPlayerTarget.First:
                    if (_viewModel.Width == 0)
                    {
                        _viewModel.Width = broadcastFrame.Width;
                    }
                    if (_viewModel.Height == 0)
                    {
                        _viewModel.Height = broadcastFrame.Height;
                    }
                    _viewModel.BroadcastFrame = broadcastFrame;
                    break;
                case SplitPlayerTarget.Second:
                    if (_viewModel.SplitWidth == 0)
                    {
                        _viewModel.SplitWidth = broadcastFrame.Width;
                    }
                    if (_viewModel.SplitHeight == 0)
                    {
                        _viewModel.SplitHeight = broadcastFrame.Height;
                    }
                    _viewModel.BroadcastFrame2 = broadcastFrame;
                    break;
                default:
                    return;
            }
            // Reached only for First or Second, after the view model already holds the new frame.
            _viewModel.StreamPresenter.DraftFrame(broadcastFrame, targetToPlay);
        }

        public void ResetPreview1ToDefaultSettings(double? width = null, double? height = null)
        {
            View.ResetPreview1(width, height);
        }

        public void ResetPreview2ToDefaultSettings(double? width = null, double? height = null)
        {
            View.ResetPreview2(width, height);
        }

        public void ShowPrompt(string selectedTeam, BitmapImage topPrompt, BitmapImage bottomPrompt, Visibility teamSelectionVisibility)
        {
            _viewModel.ShowPrompt(selectedTeam, topPrompt, bottomPrompt, teamSelectionVisibility);
        }

        public void HidePrompt()
        {
            _viewModel.HidePrompt();
        }

        public void SwitchSplitScreenMode(SplitScreenMode mode)
        {
            // Only mode Two turns split screen on; every other mode turns it off.
            _viewModel.SplitScreenEnabled = mode == SplitScreenMode.Two;
        }

        public override void Show()
        {
            // Setup runs only when no view exists or the view is hidden. Calling Show while the
            // view is visible does nothing, so the prompt state and key handler stay as they are.
            if (View == null || View.IsVisible == false)
            {
                // Clears any prompt left over from an earlier session before the view is set up
                // again.
                HidePrompt();
                Init(_viewModel);
                View.KeyPressedHandler = KeyPressedHandler;
                base.Show();
            }
        }
    }
}
