using ClientPlugins.Timelines.GoogleCalendar;
using Example;
using Google.Apis.Calendar.v3.Data;

namespace Tests;

public class GoogleCalendarTests
{
    private const string Data = """
        { "google": {
          "colors": { "1": { "background": "#a4bdfc" }, "2": { "background": "#7ae7bf" } },
          "calendars": [
            { "id": "work", "summary": "Work", "colorId": "1", "timeZone": "UTC", "events": [
              { "id": "w1", "summary": "Standup", "location": "Room 2", "start": { "dateTime": "2026-12-14T09:00:00Z" }, "end": { "dateTime": "2026-12-14T09:15:00Z" } },
              { "id": "w2", "summary": "Early", "start": { "dateTime": "2026-12-14T00:00:00Z" }, "end": { "dateTime": "2026-12-14T01:00:00Z" } },
              { "id": "w3", "summary": "Late", "start": { "dateTime": "2026-12-14T23:00:00Z" }, "end": { "dateTime": "2026-12-15T00:00:00Z" } },
              { "id": "w4", "summary": "Across", "start": { "dateTime": "2026-12-13T23:30:00Z" }, "end": { "dateTime": "2026-12-14T00:30:00Z" } },
              { "id": "w5", "summary": "Holiday", "start": { "date": "2026-12-14" }, "end": { "date": "2026-12-15" } },
              { "id": "w6", "summary": "Review", "start": { "dateTime": "2026-12-12T14:00:00Z" }, "end": { "dateTime": "2026-12-12T15:00:00Z" } } ] },
            { "id": "home", "summary": "Home", "colorId": "2", "timeZone": "UTC", "events": [
              { "id": "h1", "summary": "Dinner", "start": { "dateTime": "2026-12-14T19:00:00Z" }, "end": { "dateTime": "2026-12-14T21:00:00Z" } },
              { "id": "h2", "summary": "Dentist", "start": { "dateTime": "2026-12-13T16:00:00Z" }, "end": { "dateTime": "2026-12-13T17:00:00Z" } } ] },
            { "id": "other", "summary": "Other", "colorId": "1", "timeZone": "UTC", "events": [
              { "id": "o1", "summary": "Not chosen", "start": { "dateTime": "2026-12-14T12:00:00Z" }, "end": { "dateTime": "2026-12-14T13:00:00Z" } } ] } ] } }
        """;

    /// <summary>A data root holding the token that a finished sign-in leaves for the timeline key.</summary>
    private static string DataRootWithToken(string timelineKey)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // The file name is the stored type's full name, a dash and the key, as Google's file data
        // store builds it, so the plugin finds the token for "k1" without a sign-in.
        var folder = Directory.CreateDirectory(Path.Combine(root, "ClientPlugins.Timelines.GoogleCalendar")).FullName;
        // Issued now with a one-day lifetime, so the token is not seen as expired during the test.
        var issued = DateTime.UtcNow.ToString("O");
        File.WriteAllText(Path.Combine(folder, $"Google.Apis.Auth.OAuth2.Responses.TokenResponse-{timelineKey}"),
            $$"""{ "access_token": "token-{{timelineKey}}", "token_type": "Bearer", "expires_in": 86400, "Issued": "{{issued}}", "IssuedUtc": "{{issued}}" }""");
        return root;
    }

    private static string[] Run(string dataRoot, params string[] args)
    {
        var output = new StringWriter();
        // Runs in this process rather than as a child, so the base address set through the
        // environment variable below applies.
        Commands.Run(new[] { "--data", dataRoot }.Concat(args).ToArray(), output);
        // StringWriter ends lines with Environment.NewLine, hence the split on it.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Where(line => !line.StartsWith("Plugins.")).ToArray();
    }

    /// <summary>
    /// The text is read as UTC and shown in local time: "2026-12-14 09:00" becomes 09:00Z in the
    /// machine's zone.
    /// </summary>
    private static string Line(string start, string end, string group, string name) =>
        $"{new DateTimeOffset(DateTime.Parse(start + "Z").ToLocalTime()):yyyy-MM-dd HH:mm zzz} - {new DateTimeOffset(DateTime.Parse(end + "Z").ToLocalTime()):yyyy-MM-dd HH:mm zzz} | {group} | {name}";

    [Fact]
    // The day keeps the chosen calendars' timed events that overlap it, clipped to it, each under
    // its calendar's group and colour; search walks the days backwards.
    public async Task DayViewAndSearchReadTheChosenCalendarsFromTheServerAndAStoppedServerGivesAnError()
    {
        var root = DataRootWithToken("k1");
        // "other" is not chosen, so its event never appears.
        string[] timeline = { "TimelineKey=k1", "CalendarsToShow=[\"work\",\"home\"]" };
        await using (var server = await StandInServer.Start(Data))
        {
            // The variable is process-wide and stays set after the server is disposed; the last
            // run depends on that.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", server.Address + "/calendar/v3/");

            // The date-only Holiday and the events of other days are absent. "Across" keeps only
            // its part on the 14th.
            Assert.Equal(new[]
            {
                Line("2026-12-14 09:00", "2026-12-14 09:15", "Work #A4BDFC", "Standup (Room 2)"),
                Line("2026-12-14 00:00", "2026-12-14 01:00", "Work #A4BDFC", "Early"),
                Line("2026-12-14 23:00", "2026-12-15 00:00", "Work #A4BDFC", "Late"),
                Line("2026-12-14 00:00", "2026-12-14 00:30", "Work #A4BDFC", "Across"),
                Line("2026-12-14 19:00", "2026-12-14 21:00", "Home #7AE7BF", "Dinner"),
            }, Run(root, new[] { "dayview", GoogleCalendarPlugin.TimelineTypeName, "2026-12-14" }.Concat(timeline).ToArray()));

            // Latest day first, and within a day the latest event first. "Across" appears once per
            // day it overlaps, clipped to each.
            Assert.Equal(new[]
            {
                Line("2026-12-14 23:00", "2026-12-15 00:00", "Work #A4BDFC", "Late"),
                Line("2026-12-14 19:00", "2026-12-14 21:00", "Home #7AE7BF", "Dinner"),
                Line("2026-12-14 09:00", "2026-12-14 09:15", "Work #A4BDFC", "Standup (Room 2)"),
                Line("2026-12-14 00:00", "2026-12-14 01:00", "Work #A4BDFC", "Early"),
                Line("2026-12-14 00:00", "2026-12-14 00:30", "Work #A4BDFC", "Across"),
                Line("2026-12-13 23:30", "2026-12-14 00:00", "Work #A4BDFC", "Across"),
                Line("2026-12-13 16:00", "2026-12-13 17:00", "Home #7AE7BF", "Dentist"),
                Line("2026-12-12 14:00", "2026-12-12 15:00", "Work #A4BDFC", "Review"),
            }, Run(root, new[] { "search", GoogleCalendarPlugin.TimelineTypeName, "2026-12-12", "2026-12-14" }.Concat(timeline).ToArray()));
        }

        // The address still points at the disposed server, so the request fails and only the error
        // line is left.
        Assert.StartsWith("error: HttpRequestException", Run(root, new[] { "dayview", GoogleCalendarPlugin.TimelineTypeName, "2026-12-14" }.Concat(timeline).ToArray()).Single());
    }

    [Fact]
    public void TimedEventsKeepTheirInstantAsLocalTime()
    {
        // The event carries its own +01:00 offset, so the calendar's zone does not apply. The
        // instant 08:00Z is kept, shown in local time.
        var calendarEvent = CalendarEvent.FromGoogleEvent(new Event
        {
            Id = "e1", Summary = "Standup", Location = "Room 2",
            Start = new EventDateTime { DateTime = new DateTimeOffset(2026, 12, 14, 9, 0, 0, TimeSpan.FromHours(1)) },
            End = new EventDateTime { DateTime = new DateTimeOffset(2026, 12, 14, 9, 15, 0, TimeSpan.FromHours(1)) },
        }, "Asia/Tokyo");

        Assert.False(calendarEvent.IsAllDay);
        Assert.Equal(new DateTimeOffset(2026, 12, 14, 8, 0, 0, TimeSpan.Zero).LocalDateTime, calendarEvent.StartTime);
        Assert.Equal(new DateTimeOffset(2026, 12, 14, 8, 15, 0, TimeSpan.Zero).LocalDateTime, calendarEvent.EndTime);
    }

    [Fact]
    public void EventsGivenByDateAreAllDayFromMidnightInTheCalendarsZone()
    {
        // Dates carry no time, so they are read at midnight in the calendar's zone, +09:00 for
        // Tokyo. The end date is the following midnight.
        var calendarEvent = CalendarEvent.FromGoogleEvent(new Event
        {
            Id = "e2", Summary = "Holiday",
            Start = new EventDateTime { Date = "2026-12-14" },
            End = new EventDateTime { Date = "2026-12-15" },
        }, "Asia/Tokyo");

        Assert.True(calendarEvent.IsAllDay);
        Assert.Equal(new DateTimeOffset(2026, 12, 14, 0, 0, 0, TimeSpan.FromHours(9)).LocalDateTime, calendarEvent.StartTime);
        Assert.Equal(new DateTimeOffset(2026, 12, 15, 0, 0, 0, TimeSpan.FromHours(9)).LocalDateTime, calendarEvent.EndTime);
    }
}
