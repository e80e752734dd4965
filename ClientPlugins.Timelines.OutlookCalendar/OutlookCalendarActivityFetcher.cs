/*
 * Lists a timeline's calendar events as activities, one day at a time, starting with the latest
 * day. For each day it asks OutlookCalendarImporter for events between that day's start and the
 * next day's start, both shifted by the configured day start. It passes factories that create
 * groups and activities bound to the timeline. Because it uses yield, calendars are read only as
 * the caller iterates.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Walks days from endDate down to startDate inclusive; if startDate is after endDate
        /// nothing is returned.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Finkit.ManicTime.Plugins.Timelines.Timeline timeline, int startDate, int endDate, string query, bool matchAll)
        {
            // This runs on the first MoveNext, not at call time, so a timeline of another type
            // fails only when enumeration starts.
            var typedTimeline = (OutlookCalendarTimeline)timeline;

            // We need to adopt to day start which may have hour/minute granularity
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // For startDate 5 and endDate 7 the days visited are 7, 6, 5.
            for (var date = endDate; date >= startDate; date--)
            {
                var events = OutlookCalendarImporter.GetEvents(typedTimeline.OutlookCalendars, typedTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(typedTimeline),
                    () => _timelineEntityFactory.Create<Activity>(typedTimeline),
                    date.AsStartDateTime(dayStartShift),
                    (date + 1).AsStartDateTime(dayStartShift),
                    dayStartShift);

                // Within one day, activities that end later come first, matching the newest-first
                // walk over days.
                foreach (var activity in events.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
