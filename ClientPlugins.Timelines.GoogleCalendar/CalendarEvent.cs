using System;
using System.Globalization;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// One calendar event, with its times as local times. An event given by date alone is all-day.
/// </summary>
public class CalendarEvent
{
    public string Id { get; set; }
    public string Summary { get; set; }
    public string Location { get; set; }
    public string Description { get; set; }
    public bool IsAllDay { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    public static CalendarEvent FromGoogleEvent(Event googleEvent, string calendarTimeZone)
    {
        return new CalendarEvent
        {
            Id = googleEvent.Id,
            Summary = googleEvent.Summary,
            Location = googleEvent.Location,
            Description = googleEvent.Description,
            IsAllDay = googleEvent.Start.DateTime == null,
            StartTime = ToLocalTime(googleEvent.Start, calendarTimeZone),
            EndTime = ToLocalTime(googleEvent.End, calendarTimeZone)
        };
    }

    // A timed event carries its offset; an all-day event's date starts at midnight in the
    // calendar's time zone.
    private static DateTime ToLocalTime(EventDateTime time, string calendarTimeZone)
    {
        if (time.DateTime != null)
        {
            return time.DateTime.Value.LocalDateTime;
        }

        var midnight = DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var zone = string.IsNullOrEmpty(calendarTimeZone) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(calendarTimeZone);
        return TimeZoneInfo.ConvertTime(midnight, zone, TimeZoneInfo.Local);
    }
}
