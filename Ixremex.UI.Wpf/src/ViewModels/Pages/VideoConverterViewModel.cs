/*
 * Scans a SavedVideos folder for catalog subfolders and lists the .svvf recordings in each, so the
 * user can switch catalogs, delete a catalog or a recording after a confirmation dialog, and
 * export a recording to AVI. FindMatches builds MatchCatalog objects, and each one holds its
 * RecordedChallenge list and commands that capture its path. OpenMatchCatalog then shows one
 * catalog and copies its list into RecordedChallengeFromCurrentCatalog. Delete handlers change the
 * disk first and then assign filtered copies of the lists, so the setters raise PropertyChanged.
 * Each RecordedChallenge runs its own export in a thread-pool task and reports through
 * ExportProgress.
 */
using Microsoft.Win32;
using RecEngine.VendorLibs.Basler.Core.VideoExport;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.ViewModels.Pages
{
    public partial class VideoConverterViewModel : INotifyPropertyChanged
    {
        private IEnumerable<MatchCatalog> _matchCatalogs;
        private IEnumerable<RecordedChallenge> _recordedChallengeFromCurrentCatalog;
        private string _currentOpenedMatchCatalog;

        public IEnumerable<MatchCatalog> MatchCatalogs
        {
            get => _matchCatalogs;
            set
            {
                _matchCatalogs = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<RecordedChallenge> RecordedChallengeFromCurrentCatalog
        {
            get => _recordedChallengeFromCurrentCatalog;
            set
            {
                _recordedChallengeFromCurrentCatalog = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the folder name of the open catalog, not its path, as set by OpenMatchCatalog.
        /// </summary>
        public string CurrentOpenedMatchCatalog
        {
            get => _currentOpenedMatchCatalog;
            set
            {
                _currentOpenedMatchCatalog = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshMatches { get; }

        public VideoConverterViewModel()
        {
            // The first scan runs on a thread-pool thread, so the constructor returns before
            // MatchCatalogs is filled, and MatchCatalogs stays null until then.
            Task.Run(FindMatches);

            // Each refresh builds new catalog and challenge objects, so export progress held by
            // the earlier objects is not carried over.
            RefreshMatches = new RelayCommand(_ => Task.Run(FindMatches));
        }

        private void FindMatches()
        {
            // The folder name is relative and resolves against the current working directory. When
            // the folder is missing, any earlier catalogs stay as they were.
            if (!Directory.Exists("SavedVideos"))
            {
                return;
            }

            // Each subfolder becomes one catalog whose open and delete commands capture that
            // folder's path. ToArray runs the projection once, so challenge lists and commands are
            // created here and not on each enumeration.
            MatchCatalogs = Directory.EnumerateDirectories("SavedVideos")
                .Select((matchCatalogPath) => new MatchCatalog
                (
                    GetMatchCatalogName(matchCatalogPath),
                    matchCatalogPath, 
                    GetMetadataForChallengeDirectory(matchCatalogPath),
                    new RelayCommand((_) => OpenMatchCatalog(matchCatalogPath)),
                    new RelayCommand((_) =>
                    {
                        var deleteMatchCatalogPrompt = new QuestionPromptPresenter();
                        deleteMatchCatalogPrompt.ShowDialog(
                            "Delete match catalog",
                            $"Confirm deleting match catalog {GetMatchCatalogName(matchCatalogPath)}", 
                            () =>
                            {
                                // Recursive delete removes the folder and every recording in it
                                // before the in-memory list is filtered.
                                Directory.Delete(matchCatalogPath, true);

                                deleteMatchCatalogPrompt.Close();

                                // Assigning a filtered copy raises PropertyChanged. The first
                                // remaining catalog in name order is then opened, or the challenge
                                // list is emptied when none are left.
                                MatchCatalogs = MatchCatalogs
                                    .Where((c) => c.Path != matchCatalogPath)
                                    .ToList();

                                if (MatchCatalogs.Any())
                                {
                                    OpenMatchCatalog(MatchCatalogs.First().Path);
                                }
                                else
                                {
                                    RecordedChallengeFromCurrentCatalog = Enumerable.Empty<RecordedChallenge>();
                                }

                                return Task.CompletedTask;
                            },
                            () => 
                            { 
                                deleteMatchCatalogPrompt.Close();
                                return Task.CompletedTask;
                            },
                            true);
                    })
                ))
                .OrderBy((o) => o.CatalogName)
                .ToArray();

            // Opens the first catalog by name (folders B and A give A), and this also hides every
            // other catalog.
            if (MatchCatalogs.Any())
            {
                OpenMatchCatalog(MatchCatalogs.First().Path);
            }
        }

        private string GetMatchCatalogName(string matchCatalogPath)
        {
            // Takes the text after the last separator. On Windows, SavedVideos\Match1 yields
            // Match1.
            return matchCatalogPath.Split(Path.DirectorySeparatorChar).Last();
        }

        private IEnumerable<RecordedChallenge> GetMetadataForChallengeDirectory(string matchCatalogPath)
        {
            // Keeps only names ending in .svvf. A companion such as clip.svvfm does not match, but
            // it is deleted together with clip.svvf below.
            string[] challengePaths = Directory.EnumerateFiles(matchCatalogPath).Where((path) => path.EndsWith(".svvf")).ToArray();

            if (!challengePaths.Any())
            {
                // An empty folder yields an empty sequence, not null, so later Where and First
                // calls still work.
                return Enumerable.Empty<RecordedChallenge>();
            }

            // Built once, so a challenge keeps its export progress when its catalog is opened again.
            return challengePaths
                .Select((challengePath) => new RecordedChallenge
                (
                    GetChallengeFileName(challengePath),
                    challengePath,
                    new RelayCommand((_) =>
                    {
                        var deleteChallengePrompt = new QuestionPromptPresenter();
                        deleteChallengePrompt.ShowDialog("Delete challenge",
                            $"Confirm deleting challenge {GetChallengeFileName(challengePath)}",
                            () =>
                            {
                                // The dialog may be confirmed after the files are gone. When
                                // neither the recording nor its .svvfm companion exists, the
                                // dialog just closes and both lists stay unchanged.
                                if(!FileExists(challengePath))
                                {
                                    deleteChallengePrompt.Close();
                                    return Task.CompletedTask;
                                }

                                // Both files are removed. File.Delete does not throw when a file
                                // is already missing from an existing folder, so a lone .svvf or a
                                // lone .svvfm is handled.
                                File.Delete(challengePath);
                                File.Delete(Path.ChangeExtension(challengePath, ".svvfm"));

                                // The filter compares full paths, which are distinct per file, so
                                // only this recording drops out of the shown list.
                                RecordedChallengeFromCurrentCatalog = RecordedChallengeFromCurrentCatalog
                                    .Where((o) => o.FullPath != challengePath)
                                    .ToList();
                                // The catalog keeps the shorter list, so opening it again does not bring the
                                // challenge back.
                                MatchCatalogs.First((c) => c.Path == matchCatalogPath).Challenges = RecordedChallengeFromCurrentCatalog;

                                // The dialog closes only after both lists are updated.
                                deleteChallengePrompt.Close();

                                return Task.CompletedTask;
                            },
                            () =>
                            {
                                deleteChallengePrompt.Close();
                                return Task.CompletedTask;
                            },
                            true);
                    })
                ))
                .OrderBy((o) => o.Name)
                .ToList();
        }

        /// <summary>
        /// True when either the file or its companion is present; the companion path comes from
        /// swapping the extension, so x.svvf checks x.svvf and x.svvfm.
        /// </summary>
        private static bool FileExists(string path)
        {
            return File.Exists(path) || File.Exists(Path.ChangeExtension(path, ".svvfm"));
        }

        private string GetChallengeFileName(string fullPath)
        {
            return Path.GetFileName(fullPath);
        }

        /// <summary>
        /// Walks every catalog. The one whose path equals the argument is shown and supplies the
        /// current list and name, and all others are hidden. A path with no match hides them all
        /// and leaves the current list and name unchanged.
        /// </summary>
        private void OpenMatchCatalog(string path)
        {
            foreach (MatchCatalog catalog in MatchCatalogs)
            {
                if (catalog.Path == path)
                {
                    catalog.Activate();
                    RecordedChallengeFromCurrentCatalog = catalog.Challenges;
                    CurrentOpenedMatchCatalog = catalog.CatalogName;
                }
                else
                {
                    catalog.Deactivate();
                }
            }
        }
    }

    public partial class MatchCatalog : INotifyPropertyChanged
    {
        public string CatalogName { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// Settable so the challenge delete handler can store the shortened list, which
        /// OpenMatchCatalog later reads.
        /// </summary>
        public IEnumerable<RecordedChallenge> Challenges { get; set; }

        public Visibility Visibility { get; private set; }

        public ICommand OpenMatchCatalog { get; }

        public ICommand DeleteMatchCatalog { get; }

        private MatchCatalog() { }

        public MatchCatalog(
            string catalogName,
            string path, 
            IEnumerable<RecordedChallenge> challenges,
            ICommand openMatchCatalog,
            ICommand deleteMatchCatalog)
        {
            CatalogName = catalogName;
            Path = path;
            Challenges = challenges;
            OpenMatchCatalog = openMatchCatalog;
            DeleteMatchCatalog = deleteMatchCatalog;
            // Catalogs start hidden; only Activate and Deactivate change this, and each raises
            // PropertyChanged for Visibility.
            Visibility = Visibility.Hidden;
        }

        public void Activate()
        {
            Visibility = Visibility.Visible;
            OnPropertyChanged(nameof(Visibility));
        }

        public void Deactivate()
        {
            Visibility = Visibility.Hidden;
            OnPropertyChanged(nameof(Visibility));
        }
    }

    public partial class RecordedChallenge : INotifyPropertyChanged
    {
        private double _exportProgress;

        public string Name { get; }

        public string FullPath { get; }

        public ICommand DeleteChallenge { get; }

        /// <summary>
        /// Holds the latest value passed by the export callback, or 100 once the exporter flags
        /// completion.
        /// </summary>
        public double ExportProgress 
        {
            get => _exportProgress;
            set
            {
                _exportProgress = value;
                OnPropertyChanged();
            } 
        }

        public ICommand ExportChallenge { get; }

        private RecordedChallenge() { }

        public RecordedChallenge(
            string name,
            string fullPath,
            ICommand deleteChallenge)
        {
            Name = name;
            FullPath = fullPath;
            DeleteChallenge = deleteChallenge;

            // Does nothing when the .svvf file is missing or the save dialog is cancelled.
            // Otherwise the export starts via Task.Run, so the command returns at once.
            ExportChallenge = new RelayCommand((_) =>
            {
                if(!File.Exists(fullPath))
                {
                    return;
                }

                string savingPath = VideoDialog();

                if (string.IsNullOrEmpty(savingPath))
                {
                    return;
                }

                Task.Run(() => Export(FullPath, savingPath));
            });
        }

        private string VideoDialog()
        {
            SaveFileDialog sfd = new SaveFileDialog()
            {
                Filter = "AVI Files (*.avi)|*.avi"
            };

            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // give null here.
            if (sfd.ShowDialog() != true)
            {
                return null;
            }

            return sfd.FileName;
        }

        private async Task Export(string svvfPath, string outputPath)
        {
            // The metadata is read from the recording itself and then passed to the exporter with
            // both paths.
            var metadata = VideoMetadata.Read(svvfPath);

            var exporter = new AviExporter();

            await exporter.Export(
                svvfPath,
                outputPath,
                metadata,
                progress =>
                {
                    // When the second tuple item is true, progress is pinned to 100; otherwise the
                    // first item is used as given.
                    if (progress.Item2)
                        ExportProgress = 100;
                    else
                        ExportProgress = progress.Item1;
                });
        }
    }

    public partial class VideoConverterViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Same equality-guarded setter as in the other view models. The properties in this class
        /// use their own setters instead and raise PropertyChanged on every set.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    public partial class MatchCatalog : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false without notifying when the values compare equal; otherwise assigns and
        /// raises PropertyChanged.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    public partial class RecordedChallenge : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false without notifying when the values compare equal; otherwise assigns and
        /// raises PropertyChanged.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
