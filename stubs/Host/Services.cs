// Stand-in for the host program's services that the Exchange calendar part is handed.
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The protected store of passwords. This machine has none: the stored text is handed back.</summary>
    public class IPE
    {
        public string Decrypt(string storedText) => storedText;
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public record SavedTimeline(Timeline Timeline, object Timestamp);

    /// <summary>Keeps each saved timeline in memory and answers with a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        public List<Timeline> Saved { get; } = new();

        public Task<SavedTimeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (Saved)
            {
                Saved.Remove(timeline);
                Saved.Add(timeline);
            }
            return Task.FromResult(new SavedTimeline(timeline, DateTime.UtcNow.Ticks));
        }
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static JsonSerializerSettings Default { get; } = new();
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class SharedDateTimeHelper
    {
        /// <summary>The time in UTC, e.g. 2026-12-14T08:00:00.000Z.</summary>
        public static string FormatIso8601(DateTimeOffset time) => time.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
    }
}
