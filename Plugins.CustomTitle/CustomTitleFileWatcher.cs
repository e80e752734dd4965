/*
 * Raises Changed when one file at a given path is created, changed, deleted or renamed, or when
 * its containing folder is renamed to or from the watched location. Start builds two
 * FileSystemWatchers rooted at the file's grandparent directory. One is filtered to the file name;
 * the other has no filter and reports only renames, so folder moves are also seen. Start calls
 * Stop first, so it can be repeated. A shared lock guards the watcher fields.
 */
using System;
using System.IO;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {

        public event EventHandler Changed;

        public CustomTitleFileWatcher(string path)
        {
            _syncRoot = new object();
            // An empty subscriber keeps Changed non-null, so OnChanged can invoke it without a
            // null check.
            Changed += delegate (object sender, EventArgs e) { };
            _filePath = path;
            _fileName = Path.GetFileName(path);
            _filePrentDirectory = Path.GetDirectoryName(path);
            // For C:\a\b\title.txt this gives the file name title.txt, the directory C:\a\b and
            // the grandparent C:\a, where both watchers are rooted.
            _filePrentParentDirectory = Path.GetDirectoryName(_filePrentDirectory);
        }

        public void Start()
        {
            lock (_syncRoot)
            {
                try
                {
                    // Disposes any watchers from an earlier Start; Stop re-enters the same lock,
                    // which Monitor allows on the owning thread.
                    Stop();

                    _customTitleFileWatcher = new FileSystemWatcher(_filePrentParentDirectory, _fileName);
                    // Watching below the grandparent lets the name filter still match after the
                    // parent directory is deleted and recreated.
                    _customTitleFileWatcher.IncludeSubdirectories = true;
                    _customTitleFileWatcher.Deleted += OnFileSystemEvent;
                    _customTitleFileWatcher.Created += OnFileSystemEvent;
                    _customTitleFileWatcher.Changed += OnFileSystemEvent;
                    _customTitleFileWatcher.Renamed += OnFileSystemEvent;
                    _customTitleFileWatcher.EnableRaisingEvents = true;

                    // With no name filter this sees renames of the parent directory itself; only
                    // Renamed is subscribed.
                    _customTitleFileExistsFileWatcher = new FileSystemWatcher(_filePrentParentDirectory);
                    _customTitleFileExistsFileWatcher.IncludeSubdirectories = true;
                    _customTitleFileExistsFileWatcher.Renamed += OnFileSystemEvent;
                    _customTitleFileExistsFileWatcher.EnableRaisingEvents = true;
                }
                catch (Exception exception)
                {
                    // Errors are logged and not rethrown, so Start returns normally even if the
                    // directories do not exist.
                    Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(exception);
                }
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                if (_customTitleFileWatcher != null)
                {
                    // Raising is switched off before unsubscribing and disposing, so no new
                    // callbacks start for this instance.
                    _customTitleFileWatcher.EnableRaisingEvents = false;
                    _customTitleFileWatcher.Changed -= OnFileSystemEvent;
                    _customTitleFileWatcher.Deleted -= OnFileSystemEvent;
                    _customTitleFileWatcher.Created -= OnFileSystemEvent;
                    _customTitleFileWatcher.Renamed -= OnFileSystemEvent;
                    _customTitleFileWatcher.Dispose();
                    _customTitleFileWatcher = null;
                }

                if (_customTitleFileExistsFileWatcher != null)
                {
                    _customTitleFileExistsFileWatcher.EnableRaisingEvents = false;
                    _customTitleFileExistsFileWatcher.Renamed -= OnFileSystemEvent;
                    _customTitleFileExistsFileWatcher.Dispose();
                    _customTitleFileExistsFileWatcher = null;
                }
            }
        }

        private void OnFileSystemEvent(object source, FileSystemEventArgs e)
        {
            lock (_syncRoot)
            {
                // A null watcher means Stop has run, so late events from a disposed watcher are
                // dropped.
                if (_customTitleFileWatcher != null)
                {
                    // The comparison ignores case, so a change reported as C:\A\B\TITLE.TXT still
                    // matches.
                    if (string.Compare(e.FullPath, _filePath, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        OnChanged();
                    }
                }
            }
        }

        private void OnFileSystemEvent(object source, RenamedEventArgs e)
        {
            // Handles four cases: the folder is renamed away while the file still exists, a
            // folder is renamed to the watched name and contains the file, the file itself is
            // renamed away, or another file is renamed to the watched name (a save through a
            // temporary file).
            if (string.Compare(e.OldFullPath, _filePrentDirectory, StringComparison.CurrentCultureIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName))
                || string.Compare(e.FullPath, _filePrentDirectory, StringComparison.CurrentCultureIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName))
                || string.Compare(e.OldFullPath, _filePath, StringComparison.CurrentCultureIgnoreCase) == 0
                || string.Compare(e.FullPath, _filePath, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                OnChanged();
            }
        }

        private void OnChanged()
        {
            // When called from the FileSystemEventArgs handler, this runs while _syncRoot is held,
            // so subscribers run inside the lock.
            Changed(this, EventArgs.Empty);
        }

        private readonly object _syncRoot;
        private FileSystemWatcher _customTitleFileWatcher;
        private FileSystemWatcher _customTitleFileExistsFileWatcher;

        private readonly string _filePath;
        private readonly string _fileName;
        private readonly string _filePrentDirectory;
        private readonly string _filePrentParentDirectory;
    }
}
