/*
 * Maps a window's process name and title to a document group and document name, using
 * tab-separated regex rules read from a local rules file and a common rules file. Rules load
 * lazily on first use and are cached. A watcher on the local file clears the cache so the next
 * lookup reloads both files. GetDocument and the watcher callback share one lock around the rule
 * cache and the watcher. Results go into a per-application recent-file cache, and a jump-list
 * lookup can swap the document name for a recent file path.
 */
using System.Linq;
using System.Text;
using System.IO;
using System;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Each GetDocument call takes the lock, then tries the recent-file cache, then the rules whose
    /// process name matches.
    /// </summary>
    [DocumentRetreiver(CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache recentFilesCache;        
        private readonly object sync;

        /// <summary>
        /// Created the first time LocalRulesFilePath is read, and replaced or dropped by
        /// Subscribe/UnsubscribeWatcherChanged.
        /// </summary>
        private CustomTitleFileWatcher? rulesFilesWatcher;
        private string? localRulesFilePath;
        private string? commonRulesFilePath;
        /// <summary>
        /// Null means the rules must be reloaded. The Rules getter fills it, and a watcher change
        /// event clears it.
        /// </summary>
        private TitleRule[]? rules;


        private string LocalRulesFilePath
        {
            get
            {
                // The field is assigned before SubscribeWatcherChanged runs. That method reads
                // this property again, so the nested read returns the stored path instead of
                // recursing.
                if (localRulesFilePath == null)
                {
                    localRulesFilePath = GetLocalRulesFilePath();
                    SubscribeWatcherChanged();
                }
                return localRulesFilePath;
            }
        }


        private string CommonRulesFilePath
        {
            get
            {
                if (commonRulesFilePath == null)
                {
                    commonRulesFilePath = GetCommonRulesFilePath();    
                }
                return commonRulesFilePath;
            }
        }
            

        private TitleRule[] Rules
        {
            get
            {
                if (rules == null)
                {                    
                    // Local rules come first in the array, so GetDocument tries them before common
                    // ones. TitleRule has no equality override, so Union compares by reference and
                    // keeps every parsed rule.
                    rules = LoadRules(LocalRulesFilePath).Union(LoadRules(CommonRulesFilePath)).ToArray();
                }
                return rules;
            }
        }


        public CustomTitleRetreiver(
            string commonRulesDir,
            string localRulesDir,
            JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.sync = new object();

            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            this.recentFilesCache = new RecentFileCache();
        }

        /// <summary>
        /// The file name comes from LocalizedStrings.ev. The path is stored once through
        /// CommonRulesFilePath.
        /// </summary>
        public string GetCommonRulesFilePath() => Path.Combine(commonRulesDir, LocalizedStrings.ev(19179));
        public string GetLocalRulesFilePath() => Path.Combine(localRulesDir, LocalizedStrings.ev(19353));

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            lock (sync)
            {
                if (Rules == null)
                {
                    return null;
                }

                // A cached result for this application skips rule matching entirely.
                DocumentInfo? document = recentFilesCache.GetOrClearFromCache(application);
                if (document != null)
                {
                    return document;
                }

                // The process name is compared case-insensitively, and rules are tried in file
                // order. The first rule that yields a non-empty group name wins.
                var items = Rules
                    .Where(n => string.Equals(application.ProcessName, n.ProcessName, StringComparison.OrdinalIgnoreCase));
                foreach (var item in items)
                {
                    string groupName = "";
                    // With a replacement, the group name is the whole title after regex
                    // substitution. Without one, it is the first non-empty trimmed capture group.
                    // For title "a.txt - Editor" and pattern "^(.*) - Editor$", group 1 gives
                    // "a.txt".
                    if (item.TitleReplacement != null)
                    {
                        if (!IsTitleMatch(application.WindowTitle, item.TitlePattern, item.TitleReplacement, out string group))
                            continue;

                        groupName = group;
                    }
                    else
                    {
                        var groupMatch = Regex.Match(application.WindowTitle, item.TitlePattern);
                        // No match, or a pattern with no capture groups, leaves groupName empty,
                        // so this rule is skipped below.
                        if (groupMatch.Success && groupMatch.Groups.Count >= 2)
                        {
                            for (int i = 1; i < groupMatch.Groups.Count; ++i)
                            {
                                groupName = groupMatch.Groups[i].ToString().Trim();
                                if (!string.IsNullOrEmpty(groupName))
                                    break;
                            }
                        }
                    }

                    string documentName = "";
                    if (item.DocumentPattern != null)
                    {
                        if (item.DocumentReplacement != null)
                        {
                            // A document replacement that matches nothing rejects the whole rule,
                            // even if the title part matched.
                            if (!IsTitleMatch(application.WindowTitle, item.DocumentPattern, item.DocumentReplacement, out string doc))
                                continue;

                            documentName = doc;
                        }
                        else
                        {
                            var docMatch = Regex.Match(application.WindowTitle, item.DocumentPattern);
                            if (docMatch.Success && docMatch.Groups.Count >= 2)
                            {
                                for (int i = 1; i < docMatch.Groups.Count; ++i)
                                {
                                    documentName = docMatch.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentName))
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a document pattern, the document name falls back to the group
                        // name.
                        documentName = groupName;
                    }

                    if (!string.IsNullOrEmpty(groupName))
                    {
                        if (jumpListRecentFileRetriever.IsEnabled)
                        {
                            // This assumes ProcessId has a value whenever the jump list is
                            // enabled.
                            var (recentFilePath, completed) = jumpListRecentFileRetriever.GetRecentFilePathDocument(groupName, application.ProcessId!.Value);

                            document = new DocumentInfo { DocumentGroupName = groupName, DocumentName = recentFilePath ?? documentName, DocumentType = "Title" };

                            // An unfinished lookup is not cached, so the next call runs the rules
                            // and the jump list again. A finished lookup with no path is cached
                            // only once CheckJumpListFileRetryExceeded reports true.
                            if (completed)
                            {
                                if (recentFilePath != null || recentFilesCache.CheckJumpListFileRetryExceeded(true))
                                {
                                    recentFilesCache.Cache(application, document);
                                }
                            }
                        }
                        else
                        {
                            document = new DocumentInfo { DocumentGroupName = groupName, DocumentName = documentName, DocumentType = "Title" };
                            // With the jump list off, the result is cached at once.
                            recentFilesCache.Cache(application, document);
                        }

                        return document;
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Regex.Replace keeps any text outside the matches. So pattern "^(.*) - Editor$" with
        /// replacement "$1" turns "a.txt - Editor" into "a.txt", while a partial match leaves the
        /// rest of the title in place. The counter tells a real match apart from an unchanged
        /// title.
        /// </summary>
        private bool IsTitleMatch(string title, string pattern, string replacement, out string result)
        {
            int replacementCount = 0;

            result = Regex.Replace(title, pattern, match =>
            {
                replacementCount++;

                return match.Result(replacement);
            });

            return replacementCount > 0;
        }


        /// <summary>
        /// Stops and detaches the watcher under the same lock GetDocument uses. A later read of
        /// LocalRulesFilePath does not restart it, because the path is already stored.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                UnsubscribeWatcherChanged();
            }
        }


        private void SubscribeWatcherChanged()
        {
            try
            {
                // Drops any earlier watcher first, so only one watcher raises Changed.
                UnsubscribeWatcherChanged();

                rulesFilesWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
                rulesFilesWatcher.Changed += RulesFilesWatcher_Changed;
                rulesFilesWatcher.Start();
            }
            catch (Exception ex)
            {
                // A watcher that fails to start is only logged. Rules still load, but edits to the
                // local file are not picked up.
                ApplicationLog.WriteError(ex);
            }
        }


        private void UnsubscribeWatcherChanged()
        {
            if (rulesFilesWatcher != null)
            {
                rulesFilesWatcher.Changed -= RulesFilesWatcher_Changed;
                rulesFilesWatcher.Stop();
                rulesFilesWatcher = null;
            }
        }

        private void RulesFilesWatcher_Changed(object? sender, EventArgs e)
        {
            lock (sync)
            {
                // Only clears the cache. Both files are reread on the next GetDocument.
                rules = null;
            }
        }


        /// <summary>
        /// A missing file leaves the content empty and yields an empty array. Any read or parse
        /// exception is logged and also gives an empty array, so one file cannot block the other.
        /// </summary>
        private static TitleRule[] LoadRules(string rulesFilePath)
        {
            try
            {
                string rulesContent = string.Empty;

                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(rulesFilePath))
                    {
                        rulesContent = File.ReadAllText(rulesFilePath, Encoding.UTF8);
                    }
                });

                // Lines are split on the platform newline. Lines starting with '#' are dropped, as
                // are lines without a tab after their first character. That guarantees at least
                // two columns for ParseRule.
                return rulesContent
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(n => !n.StartsWith("#") && n.IndexOfAny(new[] { '\t' }) > 0)
                    .Select(ParseRule)
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);

                return new TitleRule[] { };
            }
        }


        /// <summary>
        /// Columns: 0 is the process name, 1 the title pattern, 2 the document pattern, 4 the title
        /// replacement, 5 the document replacement.
        /// </summary>
        private static TitleRule ParseRule(string row)
        {
            var values = row.Split('\t');
            return new TitleRule
            {
                ProcessName = values[0].Trim(),
                TitlePattern = values[1].Trim(),
                DocumentPattern = GetTrimmedPart(values, 2),
                TitleReplacement = GetTrimmedPart(values, 4),
                DocumentReplacement = GetTrimmedPart(values, 5),
            };
        }


        /// <summary>
        /// Returns null when the column is absent or blank. GetDocument then uses
        /// first-capture-group matching in place of replacement.
        /// </summary>
        internal static string? GetTrimmedPart(string[] values, int index)
        {
            if (values.Length <= index)
                return null;

            var val = values[index]?.Trim();
            if (!string.IsNullOrEmpty(val))
                return val;

            return null;
        }


        private class TitleRule
        {
            public string? ProcessName { get; set; }
            public string? TitlePattern { get; set; }
            public string? DocumentPattern { get; set; }
            public string? TitleReplacement { get; set; }
            public string? DocumentReplacement { get; set; }
        }
    }
}
