using System;
using System.IO;
using System.Linq;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    /// <summary>Finds the full path of a recent file by its name in the user's jump lists.</summary>
    public class JumpListRecentFileRetriever
    {
        private static readonly string AutomaticDestinationsDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");

        public bool IsEnabled { get; private set; }

        public void SetIsEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// The path of the newest jump-list entry named <paramref name="name"/>; not completed while a
        /// jump list cannot be read yet, so that the caller asks again.
        /// </summary>
        public (string? path, bool completed) GetRecentFilePathDocument(string name, int processId)
        {
            if (!IsEnabled || !Directory.Exists(AutomaticDestinationsDir))
            {
                return (null, true);
            }

            var destinations = new List<AutomaticDestinationWithTimestamp>();
            foreach (var file in Directory.GetFiles(AutomaticDestinationsDir, "*.automaticDestinations-ms"))
            {
                try
                {
                    destinations.Add(new AutomaticDestinationWithTimestamp(AutomaticDestinationLoader.Load(file), File.GetLastWriteTimeUtc(file)));
                }
                catch (IOException)
                {
                    return (null, false);
                }
            }

            var path = destinations
                .OrderByDescending(destination => destination.Timestamp)
                .SelectMany(destination => destination.AutomaticDestination.Paths)
                .FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase));
            return (path, true);
        }
    }
}
