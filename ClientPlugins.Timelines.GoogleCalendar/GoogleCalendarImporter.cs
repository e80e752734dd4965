/*
 * Turns fetched Google Calendar events into ManicTime groups and activities for a time window.
 * GetEvents waits on the service's asynchronous fetch for the given calendar ids, builds one group
 * per returned calendar from its color, id and title, and maps that calendar's events to
 * activities in the group. Timed events that overlap the day-shifted window are kept, and each
 * activity is clipped to the from–to range.
 */
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // Result blocks this thread until the fetch finishes; a failed fetch surfaces here as an
        // AggregateException thrown to the caller.
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result.SelectMany(calendar =>
        {
            // Only pay attention to non all day events for now.
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            // A group is created for every calendar, even one whose events are all filtered out,
            // in which case no activity refers to it.
            var group = createGroup();
            group.Color = calendar.Color;
            group.SourceId = calendar.Id;
            group.DisplayName = calendar.Title;
            group.DisplayKey = group.DisplayName;
            // Keeps timed events that overlap the window from the start of the first day to the
            // start of the last day, both shifted by the configured day start.
            return calendar.CalendarEvents.Where(calendarEvent => !calendarEvent.IsAllDay && calendarEvent.EndTime > from.AsStartDate(dayStartShift) &&
            calendarEvent.StartTime < to.AsStartDate(dayStartShift)).Select(calendarEvent =>
            {
                Activity activity = createActivity();
                activity.SourceId = calendarEvent.Id;
                // Example: summary "Standup" with location "Room 2" gives "Standup (Room 2)"; an
                // empty or null location leaves just "Standup".
                activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);
                activity.Group = group;
                if (!calendarEvent.IsAllDay)
                {
                    // Clipping example: an event from 8:00 to 10:00 with from at 9:00 and to at
                    // 9:30 becomes 9:00 to 9:30.
                    activity.StartTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                    activity.EndTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;
                }
                else
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = true;
                }
                return activity;
            });
        }).ToArray();
    }
}
