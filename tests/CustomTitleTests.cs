using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

namespace Tests;

public class CustomTitleTests
{
    [Fact]
    public void FileWatcherRaisesChangedForTheRulesFileAndNotAfterStop()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var folder = Path.Combine(root, "rules");
        var file = Path.Combine(folder, "rules.txt");
        Directory.CreateDirectory(folder);
        var watcher = new CustomTitleFileWatcher(file);
        var changed = new AutoResetEvent(false);
        watcher.Changed += (_, _) => changed.Set();
        watcher.Start();
        // The pause lets events from the previous step arrive, and the reset then drops them. This
        // way only the action's own event can satisfy the wait, which lasts up to 3 seconds by
        // default.
        bool Raised(Action action, int milliseconds = 3000)
        {
            Thread.Sleep(200);
            changed.Reset();
            action();
            return changed.WaitOne(milliseconds);
        }

        Assert.True(Raised(() => File.WriteAllText(file, "a")), "created");
        Assert.True(Raised(() => File.AppendAllText(file, "b")), "changed");
        // The file is saved by writing a temporary file and moving it over the rules file with
        // overwrite.
        var temporary = Path.Combine(folder, "rules.tmp");
        File.WriteAllText(temporary, "saved");
        Assert.True(Raised(() => File.Move(temporary, file, true)), "saved through a temporary file");
        Assert.True(Raised(() => File.Move(file, Path.Combine(folder, "old.txt"))), "renamed away");
        Assert.True(Raised(() => File.WriteAllText(file, "c")), "created again");
        Assert.True(Raised(() => File.Delete(file)), "deleted");
        // The rules folder itself is moved away, and a different folder holding a rules.txt is
        // moved into its place. The event from moving the folder away is cleared inside Raised
        // before the next action.
        var other = Path.Combine(root, "other");
        Directory.CreateDirectory(other);
        File.WriteAllText(Path.Combine(other, "rules.txt"), "d");
        Directory.Move(folder, Path.Combine(root, "gone"));
        Assert.True(Raised(() => Directory.Move(other, folder)), "folder renamed into place");

        // After Stop, no event may arrive. Here a wait that sees no event always runs to its end,
        // so it is cut to 1 second.
        watcher.Stop();
        Assert.False(Raised(() => File.AppendAllText(file, "e"), 1000), "after stop");
    }

    [Fact]
    public void RecentFileCacheKeepsADocumentWhileTheWindowKeepsItsTitle()
    {
        var cache = new RecentFileCache();
        var window = new ApplicationInfo { ProcessName = "ed", ProcessId = 7, WindowTitle = "a.txt - Ed" };
        var document = new DocumentInfo { DocumentName = "a.txt" };
        cache.Cache(window, document);

        // A lookup hits only with the same process name, process id and window title. A different
        // id or title gives null.
        Assert.Same(document, cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "ed", ProcessId = 7, WindowTitle = "a.txt - Ed" }));
        Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "ed", ProcessId = 8, WindowTitle = "a.txt - Ed" }));
        Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "ed", ProcessId = 7, WindowTitle = "b.txt - Ed" }));
        // After the mismatching lookups, the first window no longer finds its document either.
        Assert.Null(cache.GetOrClearFromCache(window));
    }

    [Fact]
    public void RecentFileCacheSaysTheRetryLimitIsPassedAfterSeveralLookupsFindNoFile()
    {
        var cache = new RecentFileCache();

        Assert.False(cache.CheckJumpListFileRetryExceeded(false));
        // The fourth call in a row with true is the one that reports the limit passed. The fifth
        // gives false again.
        Assert.Equal(new[] { false, false, false, true, false },
            Enumerable.Range(0, 5).Select(_ => cache.CheckJumpListFileRetryExceeded(true)));
    }

    [Fact]
    public void JumpListRetrieverFindsNoFileWithoutAJumpListFolder()
    {
        var retriever = new JumpListRecentFileRetriever();
        retriever.SetIsEnabled(true);

        // Even when enabled, a machine with no jump-list folder gives no path, with true as the
        // second item.
        Assert.Equal(((string)null, true), retriever.GetRecentFilePathDocument("a.txt", 7));
    }
}
