/*
 * Backs a decision card for a call under review, with one review command and two outcome buttons.
 * The constructor stores the texts and team names and parses the two background colors. It wraps
 * each callback in a RelayCommand, and each command sends uppercased text to its callback. The
 * ButtonA and ButtonB labels are computed on every read, so the commands send the labels as they
 * are at click time.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;


namespace Ixremex.UI.Wpf.Controls.Decisions
{
    public class StreamControlDecisionCardModel
    {
        string _teamAName;

        string _teamBName;

        public string CallUnderReview { get; }

        public bool OutcomeByTeamEnabled { get; }

        public string ConfirmedOutcome { get; }

        public string OverturnedOutcome { get; }

        public SolidColorBrush ButtonABackground { get; }

        public SolidColorBrush ButtonBBackground { get; }

        /// <summary>
        /// When outcome-by-team is off, the label is the confirmed outcome alone. When it is on,
        /// the team A name is added; for example, "Confirmed" and "Lions" give "CONFIRMED LIONS". A
        /// null ConfirmedOutcome throws in the first branch.
        /// </summary>
        public string ButtonA
        {
            get
            {
                if (OutcomeByTeamEnabled == false)
                {
                    return ConfirmedOutcome.ToUpperInvariant();
                }

                return $"{ConfirmedOutcome} {_teamAName}".ToUpperInvariant();
            }
        }

        /// <summary>
        /// When outcome-by-team is off, the label is the overturned outcome. When it is on, it is
        /// the confirmed outcome followed by the team B name.
        /// </summary>
        public string ButtonB
        {
            get
            {
                if (OutcomeByTeamEnabled == false)
                {
                    return OverturnedOutcome.ToUpperInvariant();
                }

                return $"{ConfirmedOutcome} {_teamBName}".ToUpperInvariant();

            }
        }

        public ICommand CallUnderReviewClicked { get; }

        public ICommand ButtonAClicked { get; }

        public ICommand ButtonBClicked { get; }

        public StreamControlDecisionCardModel(
            string callUnderReview,
            bool outcomeByTeamEnabled,
            string confirmedOutcome,
            string overturnedOutcome,
            string teamAName,
            string teamBName,
            Action<string, string> callUnderReviewClicked,
            Action<string, string> buttonAClicked,
            Action<string, string> buttonBClicked,
            string buttonABackground,
            string buttonBBackground,
            TranslationsEntity translations)
        {
            CallUnderReview = callUnderReview;
            OutcomeByTeamEnabled = outcomeByTeamEnabled;
            ConfirmedOutcome = confirmedOutcome;
            OverturnedOutcome = overturnedOutcome;

            _teamAName = teamAName;
            _teamBName = teamBName;

            CallUnderReviewClicked = new RelayCommand(_ =>
            {
                // The first argument is the translated placeholder, uppercased. It falls back to
                // "CHALLENGE IN PROGRESS" when translations or its placeholder is null.
                // translations is only captured here and is not stored on the model.
                callUnderReviewClicked.Invoke(translations?.PlaceholderChallengeInProgress?.ToUpperInvariant() ?? "CHALLENGE IN PROGRESS", CallUnderReview?.ToUpperInvariant());
            }, null);

            ButtonAClicked = new RelayCommand(_ =>
            {
                // The second argument is the ButtonA label read at click time. The extra
                // ToUpperInvariant leaves that already uppercased label unchanged.
                buttonAClicked(CallUnderReview?.ToUpperInvariant(), ButtonA?.ToUpperInvariant());
            }, null);

            ButtonBClicked = new RelayCommand(_ =>
            {
                buttonBClicked(CallUnderReview?.ToUpperInvariant(), ButtonB?.ToUpperInvariant());
            }, null);

            // Both background strings must be colors that ColorConverter can parse. Otherwise
            // construction fails before the card exists.
            ButtonABackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(buttonABackground));

            ButtonBBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(buttonBBackground));
        }


    }
}
