/*
 * Enumerates calendar activities for a timeline one day at a time, newest day first, and yields
 * each day's events in descending end-time order. Day boundaries come from the global day-start
 * shift, which is read once per enumeration. As an iterator, it imports nothing until enumerated,
 * and stopping early skips the remaining days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAll)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            // Walks from endDate down to startDate inclusive, so start 5 and end 7 fetch days 7, 6
            // and 5; if startDate exceeds endDate, nothing is yielded.
            for (var date = endDate; date >= startDate; date--)
            {
                // Each day runs from its shifted start to the next day's shifted start, and the
                // factories bind new groups and activities to this timeline.
                var activities = googleCalendarImporter.GetEvents(
                    ((GoogleCalendarTimeline) timeline).TimelineKey,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                    date.AsStartDateTime(dayStartShift),
                    (date + 1).AsStartDateTime(dayStartShift));

                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
