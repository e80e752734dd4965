using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        private bool HasValidToken()
        {
            // A token counts only while it exists and its expiry is still ahead of the current UTC
            // time.
            return office365Credentials.AccessToken != null && office365Credentials.ValidUntil > DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Adds a new timeline, or updates the edited one, with the page's settings and the token
        /// of the shared credentials.
        /// </summary>
        private void AddOrUpdateTimeline()
        {
            var timeline = State.EditedTimeline == null
                ? (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName)
                : (ExchangeCalendarTimeline)State.EditedTimeline;

            timeline.DisplayName = Title;
            // UpdateInterval holds whole seconds, e.g. "300" gives five minutes; text that is not
            // a number makes int.Parse throw.
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.Color = GetColor();
            timeline.AccessToken = office365Credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(office365Credentials.ValidUntil);
            // Each byte of the cache is stored as one int; a null cache stays null.
            timeline.SerializedTokenCache = office365Credentials.TokenCache?.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = office365Credentials.TokenCacheFormat;

            // An edited timeline is the same object that was changed above, so it is updated
            // rather than added.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);
        }
    }
}
