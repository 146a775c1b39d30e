/*
 * Holds the bindable state of one stream display for a Scene: the frames for the main and second
 * previews, the decision and challenge-outcome texts with their brushes and visibility, and the
 * switch between the live stream and a placeholder. Nearly every setter stores its value and
 * raises PropertyChanged even when nothing changed, so each frame assignment reaches the view.
 * SplitScreenEnabled drives the aspect ratio and the width of the second preview. Two independent
 * sets of size and position values cover the single and the split layouts. The logo settings are
 * read from the Scene once, in the constructor.
 */
using Ixremex.Application.Stores.Scenes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixremex.UI.Wpf.ViewModels
{
    public class StreamViewModel : INotifyPropertyChanged
    {
        #region Private state backing store

        private string _decisionMakingStatus;
        private string _decision;
        private SolidColorBrush _decisionBackground;

        private bool _splitScreenEnabled;

        private BitmapSource _broadcastFrame;
        private BitmapSource _broadcastFrame2;
        /// <summary>
        /// These stay at default(Visibility), which is Visible, until a Switch or Show/Hide method
        /// runs, so both the stream and the placeholder start out visible.
        /// </summary>
        private Visibility _streamViewVisibility;
        private Visibility _placeholderViewVisibility;
        private Visibility _placeholderStateVisibility;

        private string _challengeOutcomeText;
        private SolidColorBrush _challengeOutcomeBackground;
        private Visibility _challengeOutcomeVisibility;

        /// <summary>
        /// Layout values for the single-view layout; the Split-prefixed fields below hold a
        /// separate set for split mode, and neither set is derived from the other.
        /// </summary>
        private double _singleGridWidth;
        private double _singleGridHeight;
        private double _height = 0.00;
        private double _width = 0.00;
        private double _left = 0.00;
        private double _top = 0.00;

        private double _splitSingleGridWidth;
        private double _splitSingleGridHeight;
        private double _splitHeight = 0.00;
        private double _splitWidth = 0.00;
        private double _splitLeft = 0.00;
        private double _splitTop = 0.00;

        #endregion
        #region Public

        /// <summary>
        /// Private setters with no notification: they are set only in the constructor, so the view
        /// reads them once and they stay fixed for this instance.
        /// </summary>
        public Visibility LogoColumnVisibility { get; private set; }
        public double LogoColumnWidth { get; private set; }

        public Visibility IxremexLogoVisibility { get; private set; }

        public Scene Scene { get; private set; }
        public string DecisionMakingStatus
        {
            get { return _decisionMakingStatus; }
            set
            {
                _decisionMakingStatus = value;
                OnPropertyChanged(nameof(DecisionMakingStatus));
            }
        }
        public string Decision
        {
            get { return _decision; }
            set
            {
                _decision = value;
                OnPropertyChanged(nameof(Decision));
            }
        }
        public SolidColorBrush DecisionBackground
        {
            get { return _decisionBackground; }
            set
            {
                _decisionBackground = value;
                OnPropertyChanged(nameof(DecisionBackground));
            }
        }

        /// <summary>
        /// There is no equality check, so assigning the same bitmap again still notifies the view
        /// and makes it redraw.
        /// </summary>
        public BitmapSource BroadcastFrame
        {
            get { return _broadcastFrame; }
            set
            {
                _broadcastFrame = value;
                OnPropertyChanged(nameof(BroadcastFrame));
            }
        }

        public BitmapSource BroadcastFrame2
        {
            get { return _broadcastFrame2; }
            set
            {
                _broadcastFrame2 = value;
                OnPropertyChanged(nameof(BroadcastFrame2));
            }
        }

        /// <summary>
        /// Turning split mode on switches the main stream to the portrait ratio "9:16", and turning
        /// it off switches back to "16:9".
        /// </summary>
        public bool SplitScreenEnabled
        {
            get { return _splitScreenEnabled; }
            set
            {
                _splitScreenEnabled = value;
                if (_splitScreenEnabled)
                {
                    MainStreamAspectRatio = "9:16";
                }
                else
                {
                    MainStreamAspectRatio = "16:9";
                }
                // SplitScreenSecondPreviewLength is computed from _splitScreenEnabled and has no
                // setter, so it must be announced here or the bound column would keep its old
                // width.
                OnPropertyChanged(nameof(SplitScreenSecondPreviewLength));  
            }
        }

        /// <summary>
        /// Starts at "16:9" to match SplitScreenEnabled's default of false.
        /// </summary>
        private string _mainStreamAspectRatio = "16:9";

        public string MainStreamAspectRatio
        {
            get { return _mainStreamAspectRatio; }
            set {
                // Unlike the other setters, this one notifies only on a real change, so toggling
                // split mode to the value it already has raises nothing for the ratio.
                if (_mainStreamAspectRatio != value) { 
                    _mainStreamAspectRatio = value; 
                    OnPropertyChanged(nameof(MainStreamAspectRatio));
                }
            }
        }

        /// <summary>
        /// A 0* share gives the second preview column no space while split mode is off; 1* lets it
        /// take its share of the grid when split mode is on.
        /// </summary>
        public GridLength SplitScreenSecondPreviewLength =>
            SplitScreenEnabled ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);

        public Visibility StreamViewVisibility
        {
            get { return _streamViewVisibility; }
            set
            {
                _streamViewVisibility = value;
                OnPropertyChanged(nameof(StreamViewVisibility));
            }
        }

        public Visibility PlaceholderViewVisibility
        {
            get { return _placeholderViewVisibility; }
            set
            {
                _placeholderViewVisibility = value;
                OnPropertyChanged(nameof(PlaceholderViewVisibility));
            }
        }

        public Visibility PlaceholderStateVisibility
        {
            get { return _placeholderStateVisibility; }
            set
            {
                _placeholderStateVisibility = value;
                OnPropertyChanged(nameof(PlaceholderStateVisibility));
            }
        }



        public string ChallengeOutcomeText
        {
            get { return _challengeOutcomeText; }
            set
            {
                _challengeOutcomeText = value;
                OnPropertyChanged(nameof(ChallengeOutcomeText));
            }
        }

        public SolidColorBrush ChallengeOutcomeBackground
        {
            get { return _challengeOutcomeBackground; }
            set
            {
                _challengeOutcomeBackground = value;
                OnPropertyChanged(nameof(ChallengeOutcomeBackground));
            }
        }

        public Visibility ChallengeOutcomeVisibility
        {
            get { return _challengeOutcomeVisibility; }
            set
            {
                _challengeOutcomeVisibility = value;
                OnPropertyChanged(nameof(ChallengeOutcomeVisibility));
            }
        }

        /// <summary>
        /// Sets both visibilities together so that only one of the stream and the placeholder is
        /// shown at a time; SwitchToPlaceholderView is the exact mirror.
        /// </summary>
        public void SwitchToStreamView()
        {
            PlaceholderViewVisibility = Visibility.Collapsed;
            StreamViewVisibility = Visibility.Visible;
        }

        public void SwitchToPlaceholderView()
        {
            PlaceholderViewVisibility = Visibility.Visible;
            StreamViewVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Independent of the stream/placeholder switch: this toggles only the placeholder's state
        /// element and leaves both view visibilities unchanged.
        /// </summary>
        public void ShowPlaceholderState()
        {
            PlaceholderStateVisibility = Visibility.Visible;
        }

        public void HidePlaceholderState()
        {
            PlaceholderStateVisibility = Visibility.Collapsed;
        }


        public double SingleGridWidth
        {
            get { return _singleGridWidth; }
            set
            {
                _singleGridWidth = value;
                OnPropertyChanged(nameof(SingleGridWidth));
            }
        }

        public double SingleGridHeight
        {
            get { return _singleGridHeight; }
            set
            {
                _singleGridHeight = value;
                OnPropertyChanged(nameof(SingleGridHeight));
            }
        }

        /// <summary>
        /// Height, Width, Left and Top start at 0 and are only what callers assign; nothing here
        /// clamps them or ties them to SingleGridWidth/Height.
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public double Left
        {
            get { return _left; }
            set
            {
                _left = value;
                OnPropertyChanged(nameof(Left));
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                OnPropertyChanged(nameof(Top));
            }
        }


        /// <summary>
        /// Split-mode counterparts of the single-layout values, stored and notified separately, so
        /// setting one set leaves the other untouched.
        /// </summary>
        public double SplitSingleGridWidth
        {
            get { return _splitSingleGridWidth; }
            set
            {
                _splitSingleGridWidth = value;
                OnPropertyChanged(nameof(SplitSingleGridWidth));
            }
        }

        public double SplitSingleGridHeight
        {
            get { return _splitSingleGridHeight; }
            set
            {
                _splitSingleGridHeight = value;
                OnPropertyChanged(nameof(SplitSingleGridHeight));
            }
        }

        public double SplitHeight
        {
            get { return _splitHeight; }
            set
            {
                _splitHeight = value;
                OnPropertyChanged(nameof(SplitHeight));
            }
        }

        public double SplitWidth
        {
            get { return _splitWidth; }
            set
            {
                _splitWidth = value;
                OnPropertyChanged(nameof(SplitWidth));
            }
        }

        public double SplitLeft
        {
            get { return _splitLeft; }
            set
            {
                _splitLeft = value;
                OnPropertyChanged(nameof(SplitLeft));
            }
        }

        public double SplitTop
        {
            get { return _splitTop; }
            set
            {
                _splitTop = value;
                OnPropertyChanged(nameof(SplitTop));
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Requires a non-null scene with a non-null Stream, since both are read directly.
        /// </summary>
        public StreamViewModel(Scene scene)
        {
            Scene = scene;
            LogoColumnVisibility = scene.Stream.LogosVisible ? Visibility.Visible : Visibility.Collapsed;
            // Logos visible gives a 250-wide column shown as Visible; hidden gives a 0-wide column
            // shown as Collapsed.
            LogoColumnWidth = scene.Stream.LogosVisible ? 250 : 0;
            IxremexLogoVisibility = scene.ShowIxremexLogo ? Visibility.Visible : Visibility.Collapsed;

        }
        #endregion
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
