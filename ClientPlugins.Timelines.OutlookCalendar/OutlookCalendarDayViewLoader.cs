/*
 * Loads calendar events for the day view through queued work and reports them through a callback.
 * Only the dictionary's keys are used; the timestamp values are not read. Each timeline is loaded
 * on its own and onLoadComplete is called once per timeline with a one-entry dictionary, so
 * results arrive one at a time. A failing timeline is logged and reported with a null result and
 * its exception, and the loop continues with the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns once the work is queued, and onLoadComplete is called from inside
            // that queued work.
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // If onLoadComplete itself throws here, the catch below reports the same
                        // timeline a second time, with a null result.
                        try
                        {
                            var typedTimeline = (OutlookCalendarTimeline)timeline;
                            // The whole fromLocalTime to toLocalTime range is read in one call
                            // rather than day by day. The day start shift is read again for each
                            // timeline, and the folder list is always empty.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(typedTimeline.OutlookCalendars,
                                typedTimeline.UseCategories,
                                () => _timelineEntityFactory.Create<Group>(typedTimeline),
                                () => _timelineEntityFactory.Create<Activity>(typedTimeline),
                                fromLocalTime,
                                toLocalTime,
                                _globalAppSettings.GetSnapshot().GetDayStartShift()), new Folder[0], null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // This catches failures outside the per-timeline handling, such as a throw
                    // from the callback in the inner catch. Every timeline, including ones already
                    // reported, then gets a null result.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
