/*
 * Drives the broadcast screen by forwarding view state to a StreamPresenter. Layout values for the
 * main and the split image stream are kept here, and each change to a position or size is sent to
 * the presenter straight away. One decision card is built per decision in the group. Each card's
 * callbacks move the presenter between the placeholder and the live stream view and set the
 * decision banner. Two commands show a challenge outcome with a translated label. Turning split
 * screen on or off also changes the main aspect ratio and the width of the second preview column.
 */
using Ixremex.Application.Stores.Decisions;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Controls.Decisions;
using Ixremex.UI.Wpf.Presenters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinSystemSound = System.Media.SystemSounds;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class BroadcastViewModel : INotifyPropertyChanged
    {

        public BroadcastViewModel(DecisionGroup decisionGroup, MatchInfoEntity matchInfo, Ixremex.Application.Stores.Scenes.Scene scene, TranslationsEntity translations)
        {
            // The presenter must exist first, because the commands, the card callbacks and every
            // geometry setter call into it.
            StreamPresenter = new Presenters.StreamPresenter(scene);
            SwitchToStreamView = new RelayCommand(_ => SwitchToStreamViewAction());
            SwitchToPlaceholderView = new RelayCommand(_ => SwitchToPlaceholderViewAction());

            _decisionGroup = decisionGroup;

            // Builds one card per decision in the group. Each card gets three callbacks: the first
            // shows the placeholder with a transparent decision background, and the other two go
            // live using the decision's successful or unsuccessful background colour. A match
            // started with no decision group has no cards.
            _decisionCards = decisionGroup?.Decisions.Select(d => new Ixremex.UI.Wpf.Controls.Decisions.StreamControlDecisionCardModel(
                d.CallUnderReview,
                d.OutcomeByTeamEnabled,
                d.ConfirmedOutcome,
                d.OverturnedOutcome,
                matchInfo.TeamA,
                matchInfo.TeamB,
                (situation, decision) =>
                {
                    StreamPresenter.SetDecisionMakingStatus(situation);
                    StreamPresenter.SetDecision(decision, new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("Transparent")));
                    SwitchToPlaceholderViewAction();
                    // ShowPlaceholderState must come after SwitchToPlaceholderViewAction, because
                    // that action calls HidePlaceholderState; in the reverse order the placeholder
                    // state would end up hidden.
                    StreamPresenter.ShowPlaceholderState();
                    StreamPresenter.HideChallengeOutcome();
                },
                (situation, decision) =>
                {
                    // SwitchToStreamViewAction calls CleanDecision, so it has to run before
                    // SetDecision; otherwise the decision set here would be cleared at once.
                    SwitchToStreamViewAction();
                    StreamPresenter.SetDecisionMakingStatus(situation);
                    StreamPresenter.SetDecision(decision, d.GetDecisionBackground(d.SuccessfulDecisionBackgroundColor));
                    StreamPresenter.HidePlaceholderState();
                    StreamPresenter.HideChallengeOutcome();
                },
                (situation, decision) =>
                {
                    // Same order as the successful callback: switch (which clears) first, then set
                    // the decision with the unsuccessful background.
                    SwitchToStreamViewAction();
                    StreamPresenter.SetDecisionMakingStatus(situation);
                    StreamPresenter.SetDecision(decision, d.GetDecisionBackground(d.UnsuccessfulDecisionBackgroundColor));
                    StreamPresenter.HidePlaceholderState();
                    StreamPresenter.HideChallengeOutcome();
                },
                d.SuccessfulDecisionBackgroundColor,
                d.UnsuccessfulDecisionBackgroundColor,
                translations)).ToList();


            // The banner label is the translated text, or "Successful" when translations or its
            // field is null, upper-cased with the invariant culture; with null translations the
            // banner reads "SUCCESSFUL". A new fixed-colour brush is created each time the command
            // runs.
            ShowSuccessfulChallengeOutcome = new RelayCommand(_ => StreamPresenter.SetChallengeOutcome((translations?.ChallengeOutcomeSuccessful ?? "Successful").ToUpperInvariant(), new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"))));
            ShowUnsuccessfulChallengeOutcome = new RelayCommand(_ => StreamPresenter.SetChallengeOutcome((translations?.ChallengeOutcomeUnsuccessful ?? "Unsuccessful").ToUpperInvariant(), new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"))));

            // Button captions use the same fallback and upper-casing as the commands, so each
            // button matches the banner it shows.
            SuccessfulChallengeOutcomeBtnText = (translations?.ChallengeOutcomeSuccessful ?? "Successful").ToUpperInvariant();
            UnsuccessfulChallengeOutcomeBtnText = (translations?.ChallengeOutcomeUnsuccessful ?? "Unsuccessful").ToUpperInvariant();
        }

        private readonly DecisionGroup _decisionGroup;
        private double _singleGridWidth;

        /// <summary>
        /// SingleGridWidth and SingleGridHeight only store and notify; their new values reach the
        /// presenter on the next change to Width, Height, Left or Top.
        /// </summary>
        public double SingleGridWidth
        {
            get { return _singleGridWidth; }
            set { _singleGridWidth = value; OnPropertyChanged(); }
        }
        private double _singleGridHeight;

        public double SingleGridHeight
        {
            get { return _singleGridHeight; }
            set { _singleGridHeight = value; OnPropertyChanged(); }
        }
        private double _height;
        private double _width;
        private double _left;
        private double _top;
        private double _splitSingleGridWidth;

        /// <summary>
        /// As with the single grid values, the split grid sizes are only sent with the next change
        /// to a split position or size.
        /// </summary>
        public double SplitSingleGridWidth
        {
            get { return _splitSingleGridWidth; }
            set { _splitSingleGridWidth = value; OnPropertyChanged(); }
        }
        private double _splitSingleGridHeight;

        public double SplitSingleGridHeight
        {
            get { return _splitSingleGridHeight; }
            set { _splitSingleGridHeight = value; OnPropertyChanged(); }
        }
        private double _splitHeight;

        /// <summary>
        /// Each of the four split setters sends all six current split values to SetImageStream2.
        /// When bindings update them one at a time, the presenter gets a call per change, and early
        /// calls carry older values: setting SplitWidth and then SplitHeight makes two calls, and
        /// the first still has the old height.
        /// </summary>
        public double SplitHeight
        {
            get { return _splitHeight; }
            set { _splitHeight = value; OnPropertyChanged(); StreamPresenter.SetImageStream2(SplitWidth, SplitHeight, SplitLeft, SplitTop, SplitSingleGridWidth, SplitSingleGridHeight); }
        }
        private double _splitWidth;

        public double SplitWidth
        {
            get { return _splitWidth; }
            set { _splitWidth = value; OnPropertyChanged(); StreamPresenter.SetImageStream2(SplitWidth, SplitHeight, SplitLeft, SplitTop, SplitSingleGridWidth, SplitSingleGridHeight); }
        }
        private double _splitLeft;

        public double SplitLeft
        {
            get { return _splitLeft; }
            set { _splitLeft = value; OnPropertyChanged(); StreamPresenter.SetImageStream2(SplitWidth, SplitHeight, SplitLeft, SplitTop, SplitSingleGridWidth, SplitSingleGridHeight); }
        }
        private double _splitTop;

        public double SplitTop
        {
            get { return _splitTop; }
            set { _splitTop = value; OnPropertyChanged(); StreamPresenter.SetImageStream2(SplitWidth, SplitHeight, SplitLeft, SplitTop, SplitSingleGridWidth, SplitSingleGridHeight); }
        }
        private BitmapSource _broadcastFrame;
        private BitmapSource _broadcastFrame2;
        private Visibility _promptVisibility;
        private Visibility _teamSelectionVisibility;
        private string _selectedTeam;
        private bool _splitScreenEnabled;
        private IReadOnlyCollection<StreamControlDecisionCardModel> _decisionCards;
        private string _successfulChallengeOutcomeBtnText;
        private string _unsuccessfulChallengeOutcomeBtnText;

        /// <summary>
        /// Height, Width, Left and Top each push all six main stream values to SetImageStream1
        /// after storing their own value, the same way the split setters do.
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value; OnPropertyChanged();
                StreamPresenter.SetImageStream1(Width, Height, Left, Top, SingleGridWidth, SingleGridHeight);
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged();
                StreamPresenter.SetImageStream1(Width, Height, Left, Top, SingleGridWidth, SingleGridHeight);
            }
        }

        public double Left
        {
            get { return _left; }
            set
            {
                _left = value;
                OnPropertyChanged();
                StreamPresenter.SetImageStream1(Width, Height, Left, Top, SingleGridWidth, SingleGridHeight);
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                OnPropertyChanged();
                StreamPresenter.SetImageStream1(Width, Height, Left, Top, SingleGridWidth, SingleGridHeight);
            }
        }

        public BitmapSource BroadcastFrame
        {
            get { return _broadcastFrame; }
            set
            {
                _broadcastFrame = value;
                OnPropertyChanged();
            }
        }
        public BitmapSource BroadcastFrame2
        {
            get { return _broadcastFrame2; }
            set
            {
                _broadcastFrame2 = value;
                OnPropertyChanged();
            }
        }

        public Visibility PromptVisibility
        {
            get { return _promptVisibility; }
            set { _promptVisibility = value; OnPropertyChanged(); }
        }

        public Visibility TeamSelectionVisibility
        {
            get { return _teamSelectionVisibility; }
            set { _teamSelectionVisibility = value; OnPropertyChanged(); }
        }
        public string SelectedTeam
        {
            get { return _selectedTeam; }
            set { _selectedTeam = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Starts at "16:9", which matches split screen being off at construction.
        /// </summary>
        private string _mainStreamAspectRatio = "16:9";

        public string MainStreamAspectRatio
        {
            get => _mainStreamAspectRatio;
            set
            {
                // Notifies only on a real change, so setting the same ratio again raises no event.
                if (_mainStreamAspectRatio != value)
                {
                    _mainStreamAspectRatio = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Switching split screen on sets the main ratio to "9:16" and switching it off sets
        /// "16:9". The presenter is told either way and the second preview length is re-notified.
        /// No change event is raised for SplitScreenEnabled itself.
        /// </summary>
        public bool SplitScreenEnabled
        {
            get => _splitScreenEnabled;
            set
            {
                _splitScreenEnabled = value;

                if (_splitScreenEnabled)
                    MainStreamAspectRatio = "9:16";
                else
                    MainStreamAspectRatio = "16:9";

                StreamPresenter.SetSplitScreenEnabled(value);
                OnPropertyChanged(nameof(SplitScreenSecondPreviewLength));
            }
        }

        public IReadOnlyCollection<StreamControlDecisionCardModel> DecisionCards
        {
            get => _decisionCards;
            set
            {
                // Equals on two collections compares references unless the type overrides it, so
                // assigning the same instance again raises no notification.
                if (Equals(value, _decisionCards)) return;
                _decisionCards = value;
                OnPropertyChanged();
            }
        }

        public Presenters.StreamPresenter StreamPresenter { get; private set; }
        public string SuccessfulChallengeOutcomeBtnText
        {
            get { return _successfulChallengeOutcomeBtnText; }
            set { _successfulChallengeOutcomeBtnText = value; OnPropertyChanged(); }
        }

        public string UnsuccessfulChallengeOutcomeBtnText
        {
            get { return _unsuccessfulChallengeOutcomeBtnText; }
            set { _unsuccessfulChallengeOutcomeBtnText = value; OnPropertyChanged(); }
        }

        public ICommand SwitchToStreamView { get; }
        public ICommand SwitchToPlaceholderView { get; }
        public ICommand ShowSuccessfulChallengeOutcome { get; }
        public ICommand ShowUnsuccessfulChallengeOutcome { get; }

        /// <summary>
        /// The order is show, clear the previous decision, switch view, then hide the outcome
        /// banner. Callers that want a decision shown must set it after this method returns.
        /// </summary>
        private void SwitchToStreamViewAction()
        {
            StreamPresenter.Show();
            StreamPresenter.CleanDecision();
            StreamPresenter.SwitchToStreamView();
            StreamPresenter.HideChallengeOutcome();
        }

        /// <summary>
        /// Leaves the placeholder state hidden; a caller that wants it visible calls
        /// ShowPlaceholderState afterwards, as the first card callback does.
        /// </summary>
        private void SwitchToPlaceholderViewAction()
        {
            StreamPresenter.Show();
            StreamPresenter.HidePlaceholderState();
            StreamPresenter.SwitchToPlaceholderView();
            StreamPresenter.HideChallengeOutcome();
        }

        /// <summary>
        /// With split screen off the second column is 0* and takes no space. With it on the column
        /// is 1* and takes its share of the star-sized space.
        /// </summary>
        public GridLength SplitScreenSecondPreviewLength
        {
            get
            {
                if (!SplitScreenEnabled)
                {
                    return new GridLength(0, GridUnitType.Star);
                }

                return new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Sets the selected team, shows the prompt, and applies the team-selection visibility
        /// passed in. HidePrompt collapses both prompt and team selection.
        /// </summary>
        public void ShowPrompt(string selectedTeam, BitmapImage topPrompt, BitmapImage bottomPrompt, System.Windows.Visibility teamSelectionVisibility)
        {
            SelectedTeam = selectedTeam;
            PromptVisibility = System.Windows.Visibility.Visible;
            TeamSelectionVisibility = teamSelectionVisibility;
        }

        public void HidePrompt()
        {
            PromptVisibility = System.Windows.Visibility.Collapsed;
            TeamSelectionVisibility = System.Windows.Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the value equal to the
        /// field; otherwise it assigns the value, notifies and returns true.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
