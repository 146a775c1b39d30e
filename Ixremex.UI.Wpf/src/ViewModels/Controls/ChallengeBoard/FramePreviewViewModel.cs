/*
 * Backs one camera preview tile on a challenge board. It holds the tile's canvas position and
 * size, turns incoming frames into bitmaps, and rotates them for display when a rotation is set.
 * It raises property-change notifications so a WPF view can bind to all of this. While this tile
 * is the broadcast source, each new frame is also handed to the broadcast presenter with the
 * split-screen target it should draw into. Tiles built with the public constructor coordinate
 * through a global broadcast-started event: choosing a screen on one tile emits it, and each
 * tile's handler either claims the broadcast or clears itself when another camera takes its
 * target.
 */
using RecEngine.Engine.Abstractions.Camera;
using Ixremex.UI.Wpf.Abstraction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Presenters;
using RecEngine.Engine.Abstractions.FrameStore;
using Ixremex.UI.Wpf.Features.SplitScreen;
using Ixremex.UI.Wpf.Features.FramePreviewEvent;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using RecEngine.VendorLibs.Basler.Core.ImageConverter;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.ViewModels.Controls.ChallengeBoard
{
    public sealed class FramePreviewViewModel : INotifyPropertyChanged
    {
        #region Image Rotation on Preview only (not on IXREMEX Recorded Video)
        /// <summary>
        /// Rotation applied only to the displayed bitmap; 0 skips the rotate step in both
        /// UpdateFrame overloads. It is seeded from the camera store at construction and changed by
        /// the camera settings dialog through ImageRotationDegreesChanged.
        /// </summary>
        public ushort ImageRotationDegrees{get; private set;}
        /// <summary>
        /// Passed as a callback to the camera settings view model. It raises no property change, so
        /// a new angle shows only from the next frame that arrives.
        /// </summary>
        private void ImageRotationDegreesChanged(ushort degrees)
        {
            ImageRotationDegrees = degrees;
        }
        #endregion

        public string ConnectId { get; }
        public string IxremexLabel { get; }

        /// <summary>
        /// Position and size are seeded from the CanvasPlacement in the public constructor. Each
        /// setter raises a change even when the value is the same.
        /// </summary>
        private double _canvasTop = 0;
        public double CanvasTop
        {
            get { return _canvasTop; }
            set { _canvasTop = value; OnPropertyChanged(nameof(CanvasTop)); }
        }

        private double _canvasLeft = 0;
        public double CanvasLeft
        {
            get { return _canvasLeft; }
            set { _canvasLeft = value; OnPropertyChanged(nameof(CanvasLeft)); }
        }
        
        private double _frameWidth = 0;  
        public double FrameWidth
        {
            get { return _frameWidth; }
            set 
            { 
                _frameWidth = value; 
                OnPropertyChanged(nameof(FrameWidth)); 
            }
        }
        
        private double _frameHeight = 0;
        public double FrameHeight
        { 
            get { return _frameHeight; }
            set 
            { 
                _frameHeight = value; 
                OnPropertyChanged(nameof(FrameHeight)); 
            }
        }

        public IRecEngineCamera Camera { get; set; }

        /// <summary>
        /// Each read builds a new brush; SelectToExport uses it as the highlight for a tile marked
        /// for export.
        /// </summary>
        private Brush _markedToExportColor { get => new SolidColorBrush(Color.FromRgb(255, 221, 0)); }
        private Brush _borderColor { get => new SolidColorBrush(Color.FromRgb(23, 31, 42)); }
        /// <summary>
        /// Starts in the same colour as _borderColor, so an unmarked tile matches one that has been
        /// unselected. Frozen, because tiles are built on pool threads and the UI draws it.
        /// </summary>
        private Brush _frameColor = (Brush)new SolidColorBrush(Color.FromRgb(23, 31, 42)).GetAsFrozen();

        Brush _selectedScreenToUpdateFrameBorderColor;
        public Brush SelectedScreenToUpdateFrameBorderColor
        {
            // The colour depends only on SelectedScreenToUpdateFrame: one colour for the first
            // screen, another for the second, and transparent when unselected. The
            // SelectedScreenToUpdateFrame setter raises the change for this property so the
            // binding reads it again.
            get { 
                if(SelectedScreenToUpdateFrame == SplitPlayerTarget.First)
                    return new SolidColorBrush(Color.FromRgb(1, 110, 78));
                else if(SelectedScreenToUpdateFrame == SplitPlayerTarget.Second)
                    return new SolidColorBrush(Color.FromRgb(192, 96, 40));
                else
                    return (_selectedScreenToUpdateFrameBorderColor = new SolidColorBrush(Colors.Transparent));
            }

        }
        public Brush FrameColor
        {
            get { return _frameColor; }
            set { _frameColor = value; OnPropertyChanged(nameof(FrameColor)); }
        }

        bool _isMarkedToChallenge = false;
        public bool IsMarkedToChallenge
        {
            get { return _isMarkedToChallenge; }
            set { _isMarkedToChallenge = value; OnPropertyChanged(nameof(IsMarkedToChallenge)); }
        }
        

        System.Windows.Visibility _secondScreenSelectorVisibility = System.Windows.Visibility.Hidden;
        public System.Windows.Visibility SecondScreenSelectorVisibility
        {
            get { return _secondScreenSelectorVisibility; }
            set { _secondScreenSelectorVisibility = value; OnPropertyChanged(nameof(SecondScreenSelectorVisibility)); }
        }

        System.Windows.Visibility _cameraLostIconVisibility;
        public System.Windows.Visibility CameraLostIconVisibility
        {
            get { return _cameraLostIconVisibility; }
            set { _cameraLostIconVisibility = value; OnPropertyChanged(nameof(CameraLostIconVisibility)); }
        }

        private string _currentFps;

        public string CurrentFps
        {
            get => _currentFps;
            set { _currentFps = value; OnPropertyChanged(nameof(CurrentFps)); }
        }

        /// <summary>
        /// The lost-camera icon is shown or hidden here; both constructors start it collapsed.
        /// </summary>
        public void HandleUiWhenCameraLost ()  => CameraLostIconVisibility = System.Windows.Visibility.Visible;
        public void HandleUiWhenCameraReconnected ()  => CameraLostIconVisibility = System.Windows.Visibility.Collapsed;

        public ICommand BroadcastThisPreview { get; }
        public ICommand MarkToExport { get; }
        public ICommand SelectFirstScreen { get; }
        public ICommand SelectSecondScreen { get; }
        public ICommand OpenCameraSettings { get; }

        /// <summary>
        /// True only while this tile feeds the broadcast. It is set by BroadcastStartedForPreview
        /// and checked after every frame update to decide whether the frame goes to the presenter.
        /// </summary>
        public bool BroadcastFromThisPreview { get; set; }

        SplitPlayerTarget _selectedScreenToUpdateFrame;
        public SplitPlayerTarget SelectedScreenToUpdateFrame
        {
            get { return _selectedScreenToUpdateFrame; }
            set 
            { 
                _selectedScreenToUpdateFrame = value; 
                OnPropertyChanged(nameof(SelectedScreenToUpdateFrame));
                OnPropertyChanged(nameof(SelectedScreenToUpdateFrameBorderColor));
            }
        }

        BitmapSource _bitmap;
        /// <summary>
        /// The setter raises no change notification; both UpdateFrame overloads raise it once the
        /// final, possibly rotated, bitmap is stored.
        /// </summary>
        public BitmapSource FrameToPreview
        {
            get { return _bitmap; }
            set 
            {
                _bitmap = value;
            }
        }

        public bool IsRecordingModeActive { get; private set; }
        public string PreviewStateIcon
        {
            get
            {
                // NotifyRecordingModeChanged raises the change for this icon path along with
                // IsRecordingModeActive.
                return IsRecordingModeActive
                    ? "Resources/Icons/PreviewState/recording-icon.svg"
                    : "Resources/Icons/PreviewState/play-icon.svg";
            }
        }

        public void NotifyRecordingModeChanged(ChallengeBoardState challengeBoardState)
        {
            // Only the Recording state counts; while it holds, SelectToExport refuses to mark the
            // tile.
            IsRecordingModeActive = challengeBoardState == ChallengeBoardState.Recording;
        
            OnPropertyChanged(nameof(IsRecordingModeActive));
            OnPropertyChanged(nameof(PreviewStateIcon));
        }

        #region Unlock/Lock UI capabilities for moving and resizing the Frame Preview as per users needs.
        /// <summary>
        /// Lock state and control visibility change together: locked means collapsed, unlocked
        /// means visible.
        /// </summary>
        public bool UiMovementLocked { get; private set; }

        private System.Windows.Visibility _frameUiMovementControlsVisibility;
        public System.Windows.Visibility FrameUiMovementControlsVisibility
        {
            get { return _frameUiMovementControlsVisibility; }
            private set
            {
                _frameUiMovementControlsVisibility = value;
                OnPropertyChanged(nameof(FrameUiMovementControlsVisibility));
            }
        }
        #endregion

        /// <summary>
        /// Converts a raw camera frame through the image converter, passing the same arguments in
        /// both branches, then rotates it when a rotation is set. The property change and broadcast
        /// draft run only after the awaited conversion completes.
        /// </summary>
        public async void UpdateFrame(IVideoFrame videoFrame)
        {
            if (ImageRotationDegrees == 0)
            {
                FrameToPreview = await ImageConverter.ConvertToBitmapSource(
                    videoFrame.Frame, 
                    videoFrame.Width, 
                    videoFrame.Height,
                    videoFrame.ImageOrientation,
                    videoFrame.PixelType, "basler", 96, 96);
            }
            else
            {
                var frame = await ImageConverter.ConvertToBitmapSource(
                    videoFrame.Frame, 
                    videoFrame.Width, 
                    videoFrame.Height,
                    videoFrame.ImageOrientation,
                    videoFrame.PixelType, "basler", 96, 96);

                // Rotation wraps the converted bitmap; at 90 degrees, for example, a 640 by 480
                // frame is displayed as 480 by 640.
                FrameToPreview = RotateBitmapSource(frame, ImageRotationDegrees);
            }

            OnPropertyChanged(nameof(FrameToPreview));
            if (BroadcastFromThisPreview)
            {
                // The presenter receives the displayed, rotated frame and the split target this
                // tile currently draws into.
                _broadcastPresenter.DraftFrame(FrameToPreview, SelectedScreenToUpdateFrame);
            }

        }

        /// <summary>
        /// Wraps the source in a TransformedBitmap with a rotation, so the angle must be a multiple
        /// of 90. Freezing makes the result read-only and usable from threads other than the one
        /// that built it.
        /// </summary>
        public static BitmapSource RotateBitmapSource(BitmapSource bitmapSource, double angle)
        {
            var rotateTransform = new RotateTransform(angle);
            var transformedBitmap = new TransformedBitmap();
            transformedBitmap.BeginInit();
            transformedBitmap.Source = bitmapSource;
            transformedBitmap.Transform = rotateTransform;
            transformedBitmap.EndInit();
            transformedBitmap.Freeze();
            return transformedBitmap;
        }

        public static BitmapSource FlipBitmapSource(BitmapSource bitmapSource, bool flipX, bool flipY)
        {
            // For example, flipX true and flipY false give ScaleTransform(-1, 1), a left-right
            // mirror.
            var scaleTransform = new ScaleTransform(flipX ? -1 : 1, flipY ? -1 : 1); // -1 for flipping, 1 for no change
            return new TransformedBitmap(bitmapSource, scaleTransform);
        }

        /// <summary>
        /// Takes an already built bitmap. Apart from skipping conversion, it follows the same
        /// rotate, notify and broadcast steps as the raw-frame overload.
        /// </summary>
        public void UpdateFrame(BitmapSource frameToPreview)
        {
            if (ImageRotationDegrees == 0)
            {
                FrameToPreview = frameToPreview;
            }
            else
            {
                FrameToPreview = RotateBitmapSource(frameToPreview, ImageRotationDegrees);
            }            
            
            OnPropertyChanged(nameof(FrameToPreview));
            if (BroadcastFromThisPreview)
            {
                _broadcastPresenter.DraftFrame(FrameToPreview, SelectedScreenToUpdateFrame);
            }
        }

        public void UnlockUiMovement()
        {
            UiMovementLocked = false;
            FrameUiMovementControlsVisibility = System.Windows.Visibility.Visible;
        }
        public void LockUiMovement()
        {
            UiMovementLocked = true;
            FrameUiMovementControlsVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets only the lost-camera icon and the movement lock. It assigns no broadcast presenter
        /// and does not subscribe to broadcast events.
        /// </summary>
        private FramePreviewViewModel() 
        {
            CameraLostIconVisibility = System.Windows.Visibility.Collapsed;
            LockUiMovement();
        }

        private BroadcastPresenter _broadcastPresenter;

        public FramePreviewViewModel(
            string connectId,
            string ixremexLabel,
            CanvasPlacement previewPlacement,
            bool isRecordingModeActive,
            BroadcastPresenter broadcastPresenter,
            Action callChangeOfBroadcastFrame
            )
        {
            CameraLostIconVisibility = System.Windows.Visibility.Collapsed;

            _broadcastPresenter = broadcastPresenter;
            BroadcastFromThisPreview = false;
            SelectedScreenToUpdateFrame = SplitPlayerTarget.Unselected;

            // This subscription is what lets another tile's broadcast choice clear this tile, and
            // what lets this tile's own emitted event turn its broadcast on.
            GlobalEventManager.BroadcastStartedForPreview += BroadcastStartedForPreview;

            LockUiMovement();

            // Before the first frame no size is passed and the reset uses the broadcast image's
            // own. ConnectId is assigned later in the constructor, but it is only read when the
            // command runs.
            BroadcastThisPreview = new RelayCommand(arg =>
            {
                // Broadcasting always starts on the first split screen. The emitted event makes
                // this tile set BroadcastFromThisPreview and clears any other tile that was on the
                // first screen.
                SelectedScreenToUpdateFrame = SplitPlayerTarget.First;
                broadcastPresenter.Show();
                broadcastPresenter.ResetPreview1ToDefaultSettings(FrameToPreview?.Width, FrameToPreview?.Height);
                GlobalEventManager.EmitBroadcastStartedForPreview(ConnectId, SelectedScreenToUpdateFrame);
                callChangeOfBroadcastFrame();
            });

            MarkToExport = new RelayCommand(arg =>
            {
                // Acts as a toggle: a marked tile is unmarked, and an unmarked one is marked
                // unless recording is active.
                if (IsMarkedToChallenge)
                    UnselectFromExport();
                else 
                    SelectToExport();
            });

            // Unlike BroadcastThisPreview, this neither shows the presenter nor calls the change
            // callback; it only moves this tile's feed to the first screen and resets that
            // preview.
            SelectFirstScreen = new RelayCommand(args =>
            {
                SelectedScreenToUpdateFrame = SplitPlayerTarget.First;
                broadcastPresenter.ResetPreview1ToDefaultSettings(FrameToPreview?.Width, FrameToPreview?.Height);
                GlobalEventManager.EmitBroadcastStartedForPreview(ConnectId, SelectedScreenToUpdateFrame);

            });

            SelectSecondScreen = new RelayCommand(args =>
            {
                // Resets the second preview and claims the second screen; another camera's tile
                // that held the second screen is cleared by the event.
                SelectedScreenToUpdateFrame = SplitPlayerTarget.Second;
                broadcastPresenter.ResetPreview2ToDefaultSettings(FrameToPreview?.Width, FrameToPreview?.Height);
                GlobalEventManager.EmitBroadcastStartedForPreview(ConnectId, SelectedScreenToUpdateFrame);
            });

            OpenCameraSettings = new RelayCommand(args =>
            {
                // Rotation changes made in the dialog come back through
                // ImageRotationDegreesChanged. ShowDialog blocks until the dialog closes.
                var cameraSettingsVm = new CameraSettingsViewModel(Camera, ImageRotationDegreesChanged);
                var cameraSettingsView = new CameraSettings(cameraSettingsVm);
                cameraSettingsView.ShowDialog();
            });

            ConnectId = connectId;
            IxremexLabel = ixremexLabel;
            CanvasLeft = previewPlacement.Left;
            CanvasTop = previewPlacement.Top;
            FrameWidth = previewPlacement.PreviewWidth;
            FrameHeight = previewPlacement.PreviewHeight;
            IsRecordingModeActive = isRecordingModeActive;
            // connectId is used as the serial number for the store lookup, and the stored rotation
            // applies before any frame arrives.
            ImageRotationDegrees = IxremexCameraStore.GetBySerialNumber(connectId).ImageTransforms.RotationDegrees;
        }

        public void SelectToExport()
        {
            // Marking is refused during recording, but unmarking in UnselectFromExport is not.
            if (IsRecordingModeActive)
                return;

            IsMarkedToChallenge = true;
            FrameColor = _markedToExportColor;
        }
        public void UnselectFromExport()
        {
            IsMarkedToChallenge = false;
            // Returns the tile to the default border colour, the same colour a newly built tile
            // starts with.
            FrameColor = _borderColor;
        }

        private void BroadcastStartedForPreview(object sender, NewBroadcastStarted e) 
        {
            // Another camera claiming this tile's split target clears it, and this tile's own event
            // sets BroadcastFromThisPreview; another camera on another target leaves it as it is.
            if (e.BroadcastFromConnectId != this.ConnectId && e.SplitPlayerTarget == SelectedScreenToUpdateFrame)
            {
                // Clearing both stops later frames from being drafted to the presenter and turns
                // the selection border transparent.
                BroadcastFromThisPreview = false;
                SelectedScreenToUpdateFrame = SplitPlayerTarget.Unselected;
            }
            else if (e.BroadcastFromConnectId == this.ConnectId)
            { 
                BroadcastFromThisPreview = true;
            }
        }

        #region view model properties change
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Writes and notifies only when the value differs, and returns whether it changed.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion

        public void UpdateCurrentFps(string currentFps)
        {
            // The FPS arrives as ready-made text and is shown as given.
            CurrentFps = currentFps;
        }
    }
}
