/*
 * Loads Google Calendar activities for the day view on a queued background work item and reports
 * them through the onLoadComplete callback. LoadForAllTimelines walks the requested timelines,
 * casts each to GoogleCalendarTimeline and asks the importer for activities in the given window,
 * passing factory lambdas that create the group and activity entities. Each timeline is reported
 * with its own single-entry dictionary, so results arrive per timeline rather than all at once. A
 * failure for one timeline is reported as a null result with its exception, and the loop moves on;
 * an exception escaping the loop reports every requested timeline as null.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory; // Datatype for ManicTime
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object?> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>?, Exception?> onLoadComplete)
        {
            void LoadForAllTimelines()
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            onLoadComplete(
                                // Loading is done on background thread and the result is returned on the UI thread
                                new[] { timeline }.ToDictionary(a => a,
                                    a =>
                                    {
                                        // Loads all of the events in the specified time window and creates ManicTime
                                        //  objects to display with the day view
                                        var googleCalendarTimeline = (GoogleCalendarTimeline)a;
                                        // The lambdas capture the current timeline, so every group
                                        // and activity the importer creates belongs to it, and
                                        // CalendarsToShow limits which calendars are read.
                                        var activities = _googleCalendarImporter.GetEvents(googleCalendarTimeline.TimelineKey,
                                            () => _timelineEntityFactory.Create<Group>(timeline),
                                            () => _timelineEntityFactory.Create<Activity>(timeline),
                                            googleCalendarTimeline.CalendarsToShow,
                                            fromLocalTime, toLocalTime);
                                        return new DayViewLoadResult(activities, 
                                            new Folder[0], null);
                                    }), null);
                        }
                        catch (Exception ex)
                        {
                            // This also runs if the cast, the fetch or the success callback
                            // throws, so a timeline can be reported twice.
                            onLoadComplete(
                                // Loading is done on background thread and the result is returned on the UI thread
                                new[] { timeline }.ToDictionary(a => a, _ => (DayViewLoadResult)null!),
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Timelines already reported get a second, null result here.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, _ => (DayViewLoadResult)null!), ex);
                }
            }

            // BeginLoad returns right after queuing; nothing is loaded on the calling thread.
            ThreadHelper.QueueUserWorkItem(LoadForAllTimelines);
        }
    }
}
