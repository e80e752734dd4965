/*
 * Converts calendar events from either an on-premises Exchange server or Office 365 into
 * activities for one timeline period. The public GetEvents picks the source from the timeline.
 * Stored Credentials and Url properties select Exchange with a decrypted password. Otherwise an
 * access token selects Office 365 together with the mailbox time zone, and with neither it throws.
 * Both sources are queried a day wider on each side, and the matching private overload trims back:
 * it creates one group per call, drops events outside the period, clips the rest to it, and turns
 * qualifying all-day events into inactive activities spanning the whole period.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
    /// <summary>
    /// Credentials win over an access token when both are present. A period from the 10th to the
    /// 11th queries the 9th to the 12th, so events overlapping the edges are fetched and clipped
    /// later.
    /// </summary>
    public static Activity[] GetEvents(ExchangeCalendarTimeline timeline,
        Func<Group> getNewGroup,
        Func<Activity> getNewActivity,
        DateTime from,
        DateTime to,
        Office365CalendarService office365CalenderService,
        Func<string, string> decryptPassword,
        TimeSpan dayStartShift)
    {
        // Both properties must exist, and their values are cast to string, so a value of another
        // type throws InvalidCastException.
        if (timeline.Properties.TryGetValue("Credentials", out var credentials)
            && timeline.Properties.TryGetValue("Url", out var url))
        {
            var items = ExchangeCalendarService.GetCalendarItems((string)url, decryptPassword((string)credentials), from.AddDays(-1), to.AddDays(1)).ToArray();

            return GetEvents(getNewActivity, getNewGroup, items, from, to, dayStartShift);
        }

        if (timeline.AccessToken != null)
        {
            // Result blocks until each request finishes, and a failed request surfaces as an
            // AggregateException.
            var calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
            var timezone = office365CalenderService.GetTimezoneSetting(timeline).Result;
            return GetEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, timezone);
        }

        // Reached only when no credential pair is stored and no access token is set.
        throw new Exception("Connect to Office 365 from wizard");
    }

    private static Activity[] GetEvents(Func<Activity> getNewActivity,
        Func<Group> getNewGroup,
        Office365CalendarItem[] office365Events,
        DateTime from,
        DateTime to,
        TimeSpan dayStartShift,
        Office365TimeZoneSetting timezone)
    {
        var group = getNewGroup();

        group.SourceId = "Office 365 calender group";
        group.DisplayName = "Office 365 calender group";
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(217, 30, 24);

        var events = new List<Activity>();
        // An unknown mailbox time zone id throws TimeZoneNotFoundException here, before the loop,
        // so even an empty event list fails.
        var tzInfo = TimeZoneInfo.FindSystemTimeZoneById(timezone.TimeZone);
        for (var i = 0; i < office365Events.Length; i++)
        {
            var item = office365Events[i];
            if (item.isAllDay)
            {
                // All-day events are kept only when their start equals the shifted period start
                // exactly. DateTime equality compares ticks and ignores Kind, so an all-day event
                // starting on another day of a longer period is dropped.
                if (from.GetShiftedTime(dayStartShift) != item.start.dateTime) continue;
            }

            // Each end takes the offset in force at its own time, so an event crossing a daylight
            // saving change keeps its local times at both ends.
            var itemStart = tzInfo.GetUtcOffset(item.start.dateTime);
            var itemEnd = tzInfo.GetUtcOffset(item.end.dateTime);

            // Adding the offset and labelling the result with it keeps the instant: a stored 09:00
            // with offset +02:00 becomes 11:00+02:00, the same moment as 09:00 at offset zero.
            var itemStartTime = new DateTimeOffset(item.start.dateTime.Add(itemStart), itemStart);
            var itemEndTime = new DateTimeOffset(item.end.dateTime.Add(itemEnd), itemEnd);

            // The period bounds are mailbox times, each with the offset in force at that time.
            var fromDt = new DateTimeOffset(from.GetShiftedTime(dayStartShift), tzInfo.GetUtcOffset(from.GetShiftedTime(dayStartShift)));
            var toDt = new DateTimeOffset(to.GetShiftedTime(dayStartShift), tzInfo.GetUtcOffset(to.GetShiftedTime(dayStartShift)));
            if (item.isAllDay == false)
            {
                // DateTimeOffset compares instants, so differing offsets of event and period do
                // not skew the test. An event ending exactly at fromDt still overlaps.
                if (itemStartTime > toDt) continue;
                if (itemEndTime < fromDt) continue;
            }

            var activity = getNewActivity();
            activity.SourceId = item.id;
            // For subject Standup, location Room 4 and categories Red and Blue this gives "Standup
            // (Room 4) (Categories: Red, Blue)"; empty parts are left out.
            activity.DisplayName = item.subject + (string.IsNullOrEmpty(item.location.displayName) == false ? " (" + item.location.displayName + ")" : "") + (item.categories != null && item.categories.Count > 0 ? " (Categories: " + string.Join(", ", item.categories) + ")" : "");
            var description = item.subject;
            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
            if (item.isAllDay)
            {
                // An all-day event fills the whole requested period and is marked inactive.
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
                
            }
            else
            {
                // An event from 08:00 to 10:00 in a period from 09:00 to 17:00 is clipped to 09:00
                // to 10:00.
                activity.StartTime = fromDt > itemStartTime ? fromDt : itemStartTime;
                activity.EndTime = toDt < itemEndTime ? toDt : itemEndTime;
            }
            // Every activity from this call shares the one group created above.
            activity.Group = group;
            events.Add(activity);
        }

        return events.ToArray();
    }

    /// <summary>
    /// On-premises variant: times are converted to local with ToLocalTime and compared with the
    /// unshifted from and to; as on the cloud path, events outside the period are dropped and the
    /// others are clipped to it.
    /// </summary>
    private static Activity[] GetEvents(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] exchangeEvents, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        var group = getNewGroup();
        group.SourceId = "Exchange calender group";
        group.DisplayName = "Exchange calender group";
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(217, 30, 24);

        var events = new List<Activity>();
        for (var i = 0; i < exchangeEvents.Length; i++)
        {
            var item = exchangeEvents[i];
            if (item.IsAllDayEvent)
            {
                // Unlike the Office 365 path, times are converted with the machine's local zone
                // rather than a mailbox zone, and are compared with the unshifted period.
                if (from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime()) continue;
            }
            // The query window is a day wider on each side: events that start after the period or
            // end before it are skipped; touching the boundary still counts as overlap.
            else if (item.Start.ToLocalTime() > to || item.End.ToLocalTime() < from) continue;

            var activity = getNewActivity();
            activity.SourceId = item.ItemId.Id;
            activity.DisplayName = item.Subject + (string.IsNullOrEmpty(item.Location) == false ? " (" + item.Location + ")" : "") + (item.Categories != null && item.Categories.Length > 0 ? " (Categories: " + string.Join(", ", item.Categories) + ")" : "");
            var description = item.Subject;
            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
            if (item.IsAllDayEvent)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
            }
            activity.Group = group;
            events.Add(activity);
        }

        return events.ToArray();
    }
}
