using System.Collections.Generic;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    /// <summary>The document last found for each window, kept while the window keeps its title.</summary>
    public class RecentFileCache
    {
        private const int JumpListFileRetryLimit = 3;

        private readonly Dictionary<int, (string WindowTitle, DocumentInfo Document)> documents = new();
        private int jumpListFileRetries;

        public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
        {
            var key = application.ProcessId ?? 0;
            if (!documents.TryGetValue(key, out var cached))
            {
                return null;
            }
            if (cached.WindowTitle == application.WindowTitle)
            {
                return cached.Document;
            }
            documents.Remove(key);
            return null;
        }

        public void Cache(ApplicationInfo application, DocumentInfo document)
        {
            documents[application.ProcessId ?? 0] = (application.WindowTitle, document);
        }

        /// <summary>
        /// Counts a completed jump-list look-up that found no file; true once the count passes the
        /// limit, which starts the count again.
        /// </summary>
        public bool CheckJumpListFileRetryExceeded(bool notFound)
        {
            if (notFound && ++jumpListFileRetries > JumpListFileRetryLimit)
            {
                jumpListFileRetries = 0;
                return true;
            }
            return false;
        }
    }
}
