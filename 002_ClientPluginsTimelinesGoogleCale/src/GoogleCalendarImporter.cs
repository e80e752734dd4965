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

    /// <summary>
    /// Returns one flat array over all calendars; every activity points at the group built for its
    /// calendar, carrying that calendar's colour and title.
    /// </summary>
    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // Result waits synchronously on the fetch, so this method must run off the UI thread.
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result.SelectMany(a =>
        {
            // Only pay attention to non all day events for now.
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            var group = createGroup();
            group.Color = a.Color;
            group.SourceId = a.Id;
            group.DisplayName = a.Title;
            group.DisplayKey = group.DisplayName;
            // Keeps timed events that overlap the window from the start of the first day to the
            // start of the last day, both shifted by the configured day start.
            return a.CalendarEvents.Where(a => !a.IsAllDay && a.EndTime > from.AsStartDate(dayStartShift) &&
            a.StartTime < to.AsStartDate(dayStartShift)).Select(a =>
            {
                Activity activity = createActivity();
                activity.SourceId = a.Id;
                activity.DisplayName = a.Summary + (string.IsNullOrEmpty(a.Location) ? "" : $" ({a.Location})");
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(a.Description);
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(a.Description);
                activity.Group = group;
                if (!a.IsAllDay)
                {
                    // Clamps each event to the requested window, so an event reaching outside it
                    // is cut at from or to.
                    activity.StartTime = from > a.StartTime ? from : a.StartTime;
                    activity.EndTime = to < a.EndTime ? to : a.EndTime;
                }
                else
                {
                    // The filter above excludes all-day events, so this branch is not taken with
                    // the current filter.
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = true;
                }
                return activity;
            });
        }).ToArray();
    }
}
