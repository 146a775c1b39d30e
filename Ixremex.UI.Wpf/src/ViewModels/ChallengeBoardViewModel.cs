/*
 * A WPF view model for a board that either records live camera feeds or replays buffered footage
 * in challenge mode. StartMatch builds one preview per challenge camera from the camera store,
 * connects each to a monitored camera with a buffer of SecondsToKeep seconds, registers those
 * cameras with the workspace container, and then enters recording mode. Each mode switch starts or
 * stops recording and the time axis, then invokes NotifyRecordingModeChanged, to which the mode
 * button, the player and each preview are subscribed. In challenge mode the player calls
 * PreviewFrame to seek, and ExportChallenges writes the player's selected range for marked cameras
 * to files under a per-match folder.
 */
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Containers;
using RecEngine.Engine.Abstractions.Providers;
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Core.Containers;
using RecEngine.VendorLibs.Basler.Core.VideoExport;

using Ixremex.Application.Stores.Cameras;
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.Scenes;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Features.ChallengeAxis;
using Ixremex.UI.Wpf.Features.ChallengePlayer;
using Ixremex.UI.Wpf.Features.SplitScreen;
using Ixremex.UI.Wpf.Features.ToggleIconButton;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.ViewModels.Controls.ChallengeBoard;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels
{
    public sealed class ChallengeBoardViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Length of history in seconds, shared by the time axis, the player and each camera buffer
        /// so that all three cover the same window.
        /// </summary>
        private const int SecondsToKeep = 120;

        private readonly ICameraProvider _cameraProvider;
        /// <summary>
        /// Starts as Uninitialized and is changed afterwards only by ToggleToRecordingMode and
        /// ToggleToChallengeMode. It decides which keys are active and whether PreviewFrame does
        /// anything, and each monitored camera reads it live through its recording predicate.
        /// </summary>
        private ChallengeBoardState _boardState;

        public double CanvasActualHeight { get; private set; }
        public double CanvasActualWidth { get; private set; }
        /// <summary>
        /// Stores the canvas size reported by the view; within this class the two values are only
        /// exposed, not read.
        /// </summary>
        public void UpdateCanvasActualSize(double width, double height)
        {
            CanvasActualWidth = width;
            CanvasActualHeight = height;
        }

        public TimeAxis TimeAxis { get; private set; }
        public ChallengePlayer Player { get; private set; }
        /// <summary>
        /// A public delegate field rather than an event, invoked with the new state after each mode
        /// switch. The constructor subscribes the mode button and the player, and InitializeCameras
        /// adds one handler per preview.
        /// </summary>
        public Action<ChallengeBoardState> NotifyRecordingModeChanged;
        /// <summary>
        /// The setter raises PropertyChanged, so the view only refreshes when the whole list is
        /// replaced, as InitializeCameras does. Adding items to the existing list would not notify
        /// the view.
        /// </summary>
        public List<FramePreviewViewModel> CameraPreviews
        {
            get => _cameraPreviews;
            private set
            {
                _cameraPreviews = value;
                OnPropertyChanged(nameof(CameraPreviews));
            }
        }
        public ToggleIconButton<ChallengeBoardState> ToggleBoardModeButton { get; private set; }
        public ToggleIconButton<CameraPreviewMovementStatus> ToggleCamerasPreviewMovementLockButton { get; private set; }
        public ICommand ToggleBoardMode { get;  }
        public ICommand ToggleCamerasPreviewMovementLock { get; }
        public ICommand SaveLayoutPreview { get; }
        public ICommand ResetLayoutPreview { get; }
        public ICommand KeyPressed { get;  }
        public ICommand IncreaseRewindFrames { get; }
        public ICommand DecreaseRewindFrames { get; }

        public ICommand OpenPromptSelectionView { get; }
        public ICommand HidePrompt { get; }
        public ICommand EndMatch { get; }
        public ICommand MakeChallenge { get; }

        public ICommand PlayNMillisecondsBackward { get; }
        public ICommand PlayNMillisecondsForward { get; }

        public ICommand ToggleWindowStyle { get; }

        public ICommand SwitchToSplitOne { get; }
        public ICommand SwitchToSplitTwo { get; }

        private readonly Action _windowClose;
        private readonly BroadcastPresenter _broadcastPresenter;
        private readonly MatchInfoEntity _matchInfo;
        private readonly IWorkspaceContainer _workspaceContainer;

        private WindowStyle _windowStyle = WindowStyle.ToolWindow;
        private WindowState _windowState = WindowState.Maximized;
        private List<FramePreviewViewModel> _cameraPreviews;
        private bool _splitScreenEnabled = false;
        private bool _challengeExportInProgress =  false;
        private Visibility _makeChallengeVisibility = Visibility.Hidden;
        private Visibility _toggleModeVisibility;
        private Visibility _exportProgressVisibility = Visibility.Hidden;

        private ChallengeBoardViewModel() { }

        /// <summary>
        /// From Recording this switches to Challenge. From Challenge or Uninitialized it switches
        /// to Recording, so the first toggle after construction always starts recording.
        /// </summary>
        public void ToggleMode()
        {
            if (_boardState == ChallengeBoardState.Recording)
            {
                ToggleToChallengeMode();
                return;
            }

            ToggleToRecordingMode();
        }

        /// <summary>
        /// The checks run in order and each match returns. C, V, P and Escape work in any state,
        /// while the remaining keys depend on _boardState. P is ignored while an export runs, so
        /// the container cannot be told to start recording while it is still saving. The broadcast
        /// presenter also receives this method, so keys pressed in its window land here as well.
        /// </summary>
        public void HandleKeyDown(Key pressedKey)
        {
            if (pressedKey == Key.C)
            {
                _broadcastPresenter.ResetPreview1ToDefaultSettings();
                return;
            }
            if (pressedKey == Key.V)
            {
                _broadcastPresenter.ResetPreview2ToDefaultSettings();
                return;
            }

            if (pressedKey == Key.P && !_challengeExportInProgress)
            {
                ToggleMode();
                return;
            }

            if (pressedKey == Key.Escape)
            {
                _broadcastPresenter.HidePrompt();
                return;
            }

            // Playback navigation keys only make sense while replaying buffered footage, so they
            // are skipped while recording.
            if (_boardState == ChallengeBoardState.Challenge)
            {
                if (pressedKey == Key.X)
                {
                    Player.JumpToRightMarker();
                    return;
                }

                if (pressedKey == Key.Z)
                {
                    Player.JumpToLeftMarker();
                    return;
                }

                if (pressedKey == Key.S)
                {
                    Player.PlayMillisecondsForward();
                    return;
                }

                if (pressedKey == Key.A)
                {
                    Player.PlayMillisecondsBackward();
                    return;
                }

                if (pressedKey == Key.Add)
                {
                    Player.IncreaseRewindFrames();
                    return;
                }

                if (pressedKey == Key.Subtract)
                {
                    Player.DecreaseRewindFrames();
                    return;
                }


                // NumPad1 to NumPad7 step backward by a fraction of the time axis, and each higher
                // key passes a larger value, from 0.0010 up to 0.0040.
                switch (pressedKey)
                {
                    case Key.NumPad1:
                        Player.PlayTimeAxisPercentBackward(0.0010);
                        return;
                    case Key.NumPad2:
                        Player.PlayTimeAxisPercentBackward(0.0015);
                        return;
                    case Key.NumPad3:
                        Player.PlayTimeAxisPercentBackward(0.0018);
                        return;
                    case Key.NumPad4:
                        Player.PlayTimeAxisPercentBackward(0.0022);
                        return;
                    case Key.NumPad5:
                        Player.PlayTimeAxisPercentBackward(0.0028);
                        return;
                    case Key.NumPad6:
                        Player.PlayTimeAxisPercentBackward(0.0032);
                        return;
                    case Key.NumPad7:
                        Player.PlayTimeAxisPercentBackward(0.0040);
                        return;
                }

                // The top-row digits mirror the numpad keys, stepping forward with the same seven
                // values.
                switch (pressedKey)
                {
                    case Key.D1:
                        Player.PlayTimeAxisPercentForward(0.0010);
                        return;
                    case Key.D2:
                        Player.PlayTimeAxisPercentForward(0.0015);
                        return;
                    case Key.D3:
                        Player.PlayTimeAxisPercentForward(0.0018);
                        return;
                    case Key.D4:
                        Player.PlayTimeAxisPercentForward(0.0022);
                        return;
                    case Key.D5:
                        Player.PlayTimeAxisPercentForward(0.0028);
                        return;
                    case Key.D6:
                        Player.PlayTimeAxisPercentForward(0.0032);
                        return;
                    case Key.D7:
                        Player.PlayTimeAxisPercentForward(0.0040);
                        return;
                }
            }

            // While recording, M and N drop a marker at the current time. M uses RGB (195, 35, 40)
            // and N uses RGB (35, 195, 67), so the two kinds can be told apart on the axis.
            if (_boardState == ChallengeBoardState.Recording)
            {
                if (pressedKey == Key.M)
                {
                    TimeAxis.AddMarker(ReTimestamp.Now, Color.FromArgb(195, 35, 40));
                    return;
                }
                if (pressedKey == Key.N)
                {
                    TimeAxis.AddMarker(ReTimestamp.Now, Color.FromArgb(35, 195, 67));
                    return;
                }
            }
        }

        /// <summary>
        /// Builds the container, the broadcast presenter, the time axis and the player, and wires
        /// the commands, but does not touch any camera. StartMatch must be called before anything
        /// is recorded. The player receives PreviewFrame as the callback it uses to show buffered
        /// frames.
        /// </summary>
        public ChallengeBoardViewModel(
            ICameraProvider cameraProvider,
            DecisionGroup selectedPromptGroup,
            Scene selectedScene,
            MatchInfoEntity matchInfo,
            TranslationsEntity translations,
            Action windowClose
            )
        {
            _boardState = ChallengeBoardState.Uninitialized;

            _cameraProvider = cameraProvider;
            _matchInfo = matchInfo;
            _windowClose = windowClose;
            _workspaceContainer = new WorkspaceContainer();

            _broadcastPresenter = new BroadcastPresenter(
                HandleKeyDown,
                selectedPromptGroup,
                matchInfo,
                selectedScene,
                translations
                );

            // The axis and the player get the same length so that positions on the axis map onto
            // the span held in the camera buffers.
            TimeAxis = new TimeAxis(ChallengeBoardViewModel.SecondsToKeep);
            Player = new ChallengePlayer(TimeAxis, ChallengeBoardViewModel.SecondsToKeep, PreviewFrame);
            CameraPreviews = new List<FramePreviewViewModel>();

            // Uninitialized has its own entry because the button starts in that state. Afterwards
            // the button follows the board through its subscription to NotifyRecordingModeChanged.
            ToggleBoardModeButton = new ToggleIconButton<ChallengeBoardState>(
            new Dictionary<ChallengeBoardState, string>()
            {
                    { ChallengeBoardState.Recording, "Resources/Icons/Buttons/recording-mode-icon.svg" },
                    { ChallengeBoardState.Challenge, "Resources/Icons/Buttons/challenge-mode-icon.svg" },
                    { ChallengeBoardState.Uninitialized, "Resources/Icons/Buttons/recording-mode-icon.svg" }
            }, ChallengeBoardState.Uninitialized);

            ToggleCamerasPreviewMovementLockButton = new ToggleIconButton<CameraPreviewMovementStatus>(
            new Dictionary<CameraPreviewMovementStatus, string>()
            {
                    { CameraPreviewMovementStatus.Locked, "Resources/Icons/Buttons/lock-icon.svg" },
                    { CameraPreviewMovementStatus.Unlocked, "Resources/Icons/Buttons/unlock-icon.svg" }
            }, CameraPreviewMovementStatus.Locked);

            ToggleBoardMode = new RelayCommand((args) => ToggleMode());
            // The button is flipped first, and its new state is then applied to every preview, so
            // the previews always match the icon.
            ToggleCamerasPreviewMovementLock = new RelayCommand((args) =>
            {
                ToggleCamerasPreviewMovementLockButton.Toggle();

                foreach (var camera in CameraPreviews)
                {
                    if (ToggleCamerasPreviewMovementLockButton.State == CameraPreviewMovementStatus.Locked)
                    {
                        camera.LockUiMovement();
                    }
                    else
                    {
                        camera.UnlockUiMovement();
                    }
                }

            });

            // On confirmation, each preview's position and size are copied into its camera store
            // entry. The entry is looked up by the preview's ConnectId, which the previews were
            // built from as the camera serial number. The previews are handled concurrently.
            SaveLayoutPreview = new RelayCommand((args) =>
            {
                var questionPrompt = new QuestionPromptPresenter();
                questionPrompt.ShowDialog("Layout saving", "Layout settings saved!",
                    action: () =>
                    {
                        Parallel.ForEach(CameraPreviews, preview =>
                        {
                            var data = IxremexCameraStore.GetBySerialNumber(preview.ConnectId);

                            data.CanvasPlacement.Left = preview.CanvasLeft;
                            data.CanvasPlacement.Top = preview.CanvasTop;
                            data.CanvasPlacement.PreviewWidth = preview.FrameWidth;
                            data.CanvasPlacement.PreviewHeight = preview.FrameHeight;

                            IxremexCameraStore.AddOrUpdate(preview.ConnectId, data);
                        });
                        questionPrompt.Close();
                        return Task.CompletedTask;
                    }, no: () => Task.CompletedTask, false);
            });

            // On confirmation, every stored challenge camera has its placement reset, and the
            // defaults are copied onto the preview with the matching serial number. A stored
            // camera without a preview is only reset in the store. The prompt is closed on either
            // answer.
            ResetLayoutPreview = new RelayCommand((args) =>
            {
                var layoutResetPrompt = new QuestionPromptPresenter();
                layoutResetPrompt.ShowDialog("Layout reset", "Are you sure to reset layout to default settings?",
                    action: () =>
                    {
                        foreach (var data in IxremexCameraStore.GetAllChallengeCameras())
                        {
                            data.CanvasPlacement.ResetToDefault();
                            var preview = CameraPreviews.FirstOrDefault(c => c.ConnectId == data.SerialNumber);
                            if (preview != null)
                            {
                                preview.CanvasTop = data.CanvasPlacement.Top;
                                preview.CanvasLeft = data.CanvasPlacement.Left;
                                preview.FrameWidth = data.CanvasPlacement.PreviewWidth;
                                preview.FrameHeight = data.CanvasPlacement.PreviewHeight;
                            }
                        }

                        layoutResetPrompt.Close();

                        return Task.CompletedTask;
                    },no: () =>
                    {
                        layoutResetPrompt.Close();
                        return Task.CompletedTask;
                    }, true);
            });

            PlayNMillisecondsBackward = new RelayCommand((args) => Player.PlayMillisecondsBackward());
            PlayNMillisecondsForward = new RelayCommand((args) => Player.PlayMillisecondsForward());

            // The command parameter is unboxed to Key, so a parameter that is not a Key makes the
            // cast throw.
            KeyPressed = new RelayCommand((key) => HandleKeyDown((Key)key));
            IncreaseRewindFrames = new RelayCommand((args) => Player.IncreaseRewindFrames());
            DecreaseRewindFrames = new RelayCommand((args) => Player.DecreaseRewindFrames());

            // The mode button and the player subscribe here, before any preview does. Previews are
            // added in InitializeCameras.
            NotifyRecordingModeChanged += ToggleBoardModeButton.Toggle;
            NotifyRecordingModeChanged += Player.ChallengeBoardStateChanged;

            HidePrompt = new RelayCommand((args) => _broadcastPresenter.HidePrompt());
            EndMatch = new RelayCommand((args) =>
            {
                _windowClose.Invoke();
            });

            // The export runs on the thread pool and the returned task is not awaited, so the
            // command returns at once. The visibility properties are then changed from that
            // background thread.
            MakeChallenge = new RelayCommand((arg) =>
            {
                Task.Run(ExportChallenges);
            });

            // From a borderless window this restores a single border and leaves the window state
            // unchanged. From any other style it maximizes the window and removes the border. For
            // example, the initial ToolWindow becomes a maximized window with style None on the
            // first call.
            ToggleWindowStyle = new RelayCommand((arg) =>
            {
                if (WindowStyle == WindowStyle.None)
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    return;
                }

                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
            });

            // Clears every preview's target and broadcast flag, then makes the first preview
            // broadcast to the first screen. With no previews, nothing is selected. Because
            // InitializeCameras fills the list from a concurrent bag, which camera comes first is
            // not tied to store order.
            SwitchToSplitOne = new RelayCommand((args) =>
            {
                SplitScreenEnabled = false;
                _broadcastPresenter.SwitchSplitScreenMode(SplitScreenMode.One);

                foreach (var camera in _cameraPreviews)
                {
                    camera.SelectedScreenToUpdateFrame = SplitPlayerTarget.Unselected;
                    camera.BroadcastFromThisPreview = false;
                    camera.SecondScreenSelectorVisibility = Visibility.Hidden;
                }

                if (_cameraPreviews.Any())
                {
                    _cameraPreviews[0].BroadcastFromThisPreview = true;
                    _cameraPreviews[0].SelectedScreenToUpdateFrame = SplitPlayerTarget.First;
                }

            });

            // Only shows the second-screen selector on each preview; targets chosen earlier are
            // left as they are.
            SwitchToSplitTwo = new RelayCommand((args) =>
            {
                SplitScreenEnabled = true;
                _broadcastPresenter.SwitchSplitScreenMode(SplitScreenMode.Two);

                foreach (var camera in _cameraPreviews)
                {
                    camera.SecondScreenSelectorVisibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Recording is stopped before the container is disposed. The prompt is modal, so it is
        /// returned with the operator's answer.
        /// </summary>
        public QuestionPromptPresenter EndMatchProperly()
        {
            var endMatchPrompt = new QuestionPromptPresenter();
            endMatchPrompt.ShowDialog("End match", "Are you sure to end match?",
                action: () =>
                {
                    _workspaceContainer.StopRecording();
                    // The container is readonly and created only in the constructor, so once it is
                    // disposed here this instance cannot record again.
                    _workspaceContainer.Dispose();

                    endMatchPrompt.Close();

                    if (_broadcastPresenter != null)
                    {
                        _broadcastPresenter.Close();
                    }
                    return Task.CompletedTask;
                }, no: () =>
                {
                    endMatchPrompt.Close();
                    return Task.CompletedTask;
                }, true);

            return endMatchPrompt;
        }

        /// <summary>
        /// Bound by the window. ToggleWindowStyle writes this property, and like the other
        /// properties below, the setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public WindowStyle WindowStyle
        {
            get => _windowStyle;
            set
            {
                _windowStyle = value;
                OnPropertyChanged();
            }
        }

        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged();
            }
        }

        public bool SplitScreenEnabled
        {
            get => _splitScreenEnabled;
            set
            {
                _splitScreenEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every character that is not a word character, a hyphen or a dot becomes an underscore,
        /// and the result is cut to 255 characters. For example, "Team A/B" becomes "Team_A_B", and
        /// the spaces and colons of the timestamp format become underscores. An empty string stays
        /// empty; callers pass "" in place of a null team name.
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            string sanitized = Regex.Replace(fileName, @"[^\w\-\.]", "_");

            int maxLength = 255;
            if (sanitized.Length > maxLength)
            {
                sanitized = sanitized.Substring(0, maxLength);
            }

            return sanitized;
        }

        /// <summary>
        /// Produces timestamp-label-teamA_vs_teamB inside dirPath, with no extension. The label is
        /// inserted as given and is not sanitized. For example, teams "Red" and "Blue" with label
        /// "Cam1" give "&lt;timestamp&gt;-Cam1-Red_vs_Blue". The timestamp has a resolution of one
        /// second.
        /// </summary>
        public string GenerateFullChallengePath(MatchInfoEntity matchInfo, string dirPath, string ixremexLabel, DateTime challengeTime)
        {
            string sanitizedTimestamp = SanitizeFileName($"{challengeTime:dd-MM-yyyy HH:mm:ss}");
            string sanitizedTeamA = SanitizeFileName(matchInfo.TeamA ?? "");
            string sanitizedTeamB = SanitizeFileName(matchInfo.TeamB ?? "");

            string filename = $"{sanitizedTimestamp}-{ixremexLabel}-{sanitizedTeamA}_vs_{sanitizedTeamB}";
            return Path.Combine(dirPath, filename);
        }

        /// <summary>
        /// "SavedVideos" is a relative path, so it resolves against the process's current
        /// directory. The per-match folder is named from the match timestamp and the team names, in
        /// the same form as the file names. Both levels are created when missing, and the relative
        /// folder path is returned.
        /// </summary>
        public string EnsureChallengeDirectoryExists(MatchInfoEntity matchInfo)
        {
            string basePath = "SavedVideos";

            string sanitizedTimestamp = SanitizeFileName($"{matchInfo.Timestamp:dd-MM-yyyy HH:mm:ss}");
            string sanitizedTeamA = SanitizeFileName(matchInfo.TeamA ?? "");
            string sanitizedTeamB = SanitizeFileName(matchInfo.TeamB ?? "");

            string folderName = $"{sanitizedTimestamp}_{sanitizedTeamA}_vs_{sanitizedTeamB}";
            if (Directory.Exists(basePath) == false)
            {
                Directory.CreateDirectory(basePath);
            }

            if (Directory.Exists(Path.Combine(basePath, folderName)) == false)
            {
                Directory.CreateDirectory(Path.Combine(basePath, folderName));
            }

            return Path.Combine(basePath, folderName);
        }

        /// <summary>
        /// Hidden by ExportChallenges while saving and shown again afterwards, together with
        /// MakeChallengeVisibility.
        /// </summary>
        public Visibility ToggleModeVisibility
        {
            get => _toggleModeVisibility;
            set
            {
                _toggleModeVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility MakeChallengeVisibility
        {
            get => _makeChallengeVisibility;
            set
            {
                _makeChallengeVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown only while ExportChallenges is saving.
        /// </summary>
        public Visibility ExportProgressVisibility
        {
            get => _exportProgressVisibility;
            set
            {
                _exportProgressVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns without changing any state when no preview is marked. Otherwise it raises the
        /// export flag, which blocks the P key, and swaps the buttons for the progress indicator.
        /// It then saves every marked camera's frames over the player's range concurrently.
        /// </summary>
        private async Task ExportChallenges()
        {
            if (CameraPreviews.Any(c=>c.IsMarkedToChallenge) == false)
            {
                return;
            }
            _challengeExportInProgress = true;
            ExportProgressVisibility = Visibility.Visible;

            ToggleModeVisibility = Visibility.Hidden;
            MakeChallengeVisibility = Visibility.Hidden;

            // The flag and the buttons come back even when a save throws.
            try
            {
                // The folder is created before the time range is checked, so it exists even when
                // no frames are saved.
                var matchDir = EnsureChallengeDirectoryExists(_matchInfo);
                // ToArray captures the marked set and the file paths once. A preview unmarked
                // during the save is therefore still exported, and each path uses the clock
                // reading taken at this point.
                var exportMetadata = CameraPreviews
                    .Where(c => c.IsMarkedToChallenge)
                    .Select(c => new ExportMetadata(
                        matchDir,
                        GenerateFullChallengePath(_matchInfo, matchDir, c.IxremexLabel, DateTime.Now),
                        c.ConnectId, c.ImageRotationDegrees))
                    .ToArray();

                // When the range holds no frame, nothing is written, but the finally block still
                // restores the buttons.
                var timeRange = Player.CountChallengeSecondsRange();
                if (timeRange.hasAnyFrame)
                {
                    // All cameras save in parallel, and the export finishes only when every save
                    // has completed. The progress callback is empty, so no progress is reported.
                    await Task.WhenAll(exportMetadata.Select(m =>
                        _workspaceContainer.SaveFramesToFile(
                            m.ConnectId,
                            timeRange.timestamps,
                            (progress, isCompleted) => { },
                            m.FullFilePathWithoutExtension, m.RotationDegrees)));
                }
            }
            finally
            {
                _challengeExportInProgress = false;
                ExportProgressVisibility = Visibility.Hidden;
                ToggleModeVisibility = Visibility.Visible;
                MakeChallengeVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds previews and monitored cameras concurrently for every stored challenge camera.
        /// During StartMatch the state is still Uninitialized, so each preview is created with its
        /// recording flag false; the flag then follows NotifyRecordingModeChanged.
        /// </summary>
        private void InitializeCameras()
        {
            var cameraPreviews = new ConcurrentBag<FramePreviewViewModel>();
            var recEngineCameras = new ConcurrentBag<IRecEngineCamera>();
            var subscriptionLock = new object();

            Parallel.ForEach(IxremexCameraStore.GetAllChallengeCameras(), challengeCamera =>
            {
                var uiCamera = new FramePreviewViewModel(
                    challengeCamera.SerialNumber, challengeCamera.UserDefinedName, challengeCamera.CanvasPlacement,
                    _boardState == ChallengeBoardState.Recording,
                    _broadcastPresenter,
                    Player.CallBroadcastFramePreview);
                // Adding to a delegate is a read-combine-write on the field, so concurrent loop
                // bodies need the lock to avoid losing subscriptions.
                lock (subscriptionLock)
                {
                    NotifyRecordingModeChanged += uiCamera.NotifyRecordingModeChanged;
                }

                // The recording predicate reads _boardState every time it is called, so a camera
                // follows later mode switches. The preset's fps, frame size and pixel type
                // configure the capture.
                var (isCameraFound, recEngineCamera) = _cameraProvider.GetMonitoredCamera(new ConnectId(uiCamera.ConnectId),
                    uiCamera.HandleUiWhenCameraLost,
                    uiCamera.HandleUiWhenCameraReconnected,
                    () => _boardState == ChallengeBoardState.Recording,
                    uiCamera.UpdateCurrentFps,
                    (ushort) challengeCamera.Preset.Fps.Value,
                    challengeCamera.Preset.FrameWidth.Value,
                    challengeCamera.Preset.FrameHeight.Value,
                    challengeCamera.Preset.PixelType.Value);
                
                recEngineCamera.HandleFrame += uiCamera.UpdateFrame;
                recEngineCamera.HandleFrameFrequency = 80;
                // The buffer holds SecondsToKeep seconds at the preset fps and frame size, which
                // matches the length of the time axis.
                recEngineCamera.SetBuffer((string)recEngineCamera.Id, SecondsToKeep, (int)challengeCamera.Preset.Fps.Value, (int)challengeCamera.Preset.FrameWidth.Value,
                    (int) challengeCamera.Preset.FrameHeight.Value);
                
                uiCamera.Camera = recEngineCamera;
                cameraPreviews.Add(uiCamera);

                recEngineCameras.Add(recEngineCamera);
            });

            // The list is published once after the loop, raising a single PropertyChanged, and the
            // container then receives all cameras together.
            CameraPreviews = cameraPreviews.ToList();
            _workspaceContainer.AddCaptureSockets(recEngineCameras);
        }

        /// <summary>
        /// Does nothing outside challenge mode, because live frames reach the previews through
        /// HandleFrame. Each buffered frame goes to the first preview whose ConnectId matches its
        /// camera id, and frames with no matching preview are dropped. Cancellation is checked
        /// before each update, so a newer seek stops stale frames from being drawn.
        /// </summary>
        private async Task PreviewFrame(long millisecondTimestamp, CancellationToken cancellationToken)
        {
            //Previews (from memory)
            if (_boardState == ChallengeBoardState.Challenge)
            {
                var frames = await _workspaceContainer.GetCurrentFrames(ReTimestamp.FromMilliseconds(millisecondTimestamp), cancellationToken);
                foreach (var frame in frames)
                {
                    foreach (var preview in CameraPreviews)
                    {
                        if (preview.ConnectId == frame.CameraId)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            preview.UpdateFrame(frame);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Export marks are cleared first, so a selection from the last review does not carry into
        /// the next one. The state is set before StartRecording so that the cameras' recording
        /// predicate already reads Recording. Subscribers are notified last, when everything else
        /// has switched.
        /// </summary>
        private void ToggleToRecordingMode()
        {
            foreach (var camera in CameraPreviews)
            {
                camera.UnselectFromExport();
            }

            MakeChallengeVisibility = Visibility.Hidden;
            _boardState = ChallengeBoardState.Recording;
            _workspaceContainer.StartRecording();
            TimeAxis.Start();
            NotifyRecordingModeChanged?.Invoke(_boardState);
        }

        /// <summary>
        /// The state changes before StopRecording, so the recording predicate returns false from
        /// then on. Subscribers are notified after the axis has stopped.
        /// </summary>
        private void ToggleToChallengeMode()
        {
            MakeChallengeVisibility = Visibility.Visible;
            _boardState = ChallengeBoardState.Challenge;
            _workspaceContainer.StopRecording();
            TimeAxis.Stop();
            NotifyRecordingModeChanged?.Invoke(_boardState);
        }

        /// <summary>
        /// The cameras must exist before the first switch so that their previews receive the
        /// notification and the container has capture sockets to record from.
        /// </summary>
        public void StartMatch()
        {
            InitializeCameras();
            ToggleToRecordingMode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters can call this with
        /// no argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the new value differs under the default equality
        /// comparer, and returns whether it changed.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Unsubscribes the mode button and every preview from NotifyRecordingModeChanged, then
        /// disposes the container.
        /// </summary>
        public void Dispose()
        {
            NotifyRecordingModeChanged -= ToggleBoardModeButton.Toggle;

            foreach (var camera in CameraPreviews)
            {
                NotifyRecordingModeChanged -= camera.NotifyRecordingModeChanged;
            }

            _workspaceContainer?.Dispose();
        }
    }
}
