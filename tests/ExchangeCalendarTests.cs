using ClientPlugins.Timelines.ExchangeCalendar;
using Example;

namespace Tests;

public class ExchangeCalendarTests
{
    private const string Group = "Office 365 calender group #D91E18";

    // The mailbox is in Tokyo (UTC+9, no daylight saving time); the service gives UTC times.
    private const string Data = """
        { "graph": { "accessToken": "tok-365", "timeZone": "Tokyo Standard Time", "events": [
          { "id": "e1", "subject": "Standup", "start": { "dateTime": "2026-12-14T01:00:00.0000000" }, "end": { "dateTime": "2026-12-14T01:15:00.0000000" },
            "isAllDay": false, "location": { "displayName": "Room 2" }, "categories": ["Work", "Team"] },
          { "id": "e2", "subject": "Late call", "start": { "dateTime": "2026-12-14T14:30:00.0000000" }, "end": { "dateTime": "2026-12-14T15:30:00.0000000" },
            "isAllDay": false, "location": { "displayName": "" } },
          { "id": "e3", "subject": "Early", "start": { "dateTime": "2026-12-13T14:00:00.0000000" }, "end": { "dateTime": "2026-12-13T15:00:00.0000000" },
            "isAllDay": false, "location": { "displayName": "" } },
          { "id": "e4", "subject": "Holiday", "start": { "dateTime": "2026-12-14T00:00:00.0000000" }, "end": { "dateTime": "2026-12-15T00:00:00.0000000" },
            "isAllDay": true, "location": { "displayName": "" } },
          { "id": "e5", "subject": "Other holiday", "start": { "dateTime": "2026-12-13T00:00:00.0000000" }, "end": { "dateTime": "2026-12-14T00:00:00.0000000" },
            "isAllDay": true, "location": { "displayName": "" } },
          { "id": "e6", "subject": "Outside", "start": { "dateTime": "2026-12-15T03:00:00.0000000" }, "end": { "dateTime": "2026-12-15T04:00:00.0000000" },
            "isAllDay": false, "location": { "displayName": "" } },
          { "id": "e7", "subject": "Review", "start": { "dateTime": "2026-12-12T04:00:00.0000000" }, "end": { "dateTime": "2026-12-12T05:00:00.0000000" },
            "isAllDay": false, "location": { "displayName": "" } } ] } }
        """;

    /// <summary>
    /// The plug-in load lines are dropped, so only the command's own output is compared.
    /// </summary>
    private static string[] Run(params string[] args) =>
        DocumentTrackingTests.Run(args).Where(line => !line.StartsWith("Plugins.")).ToArray();

    /// <summary>An all-day activity spans the requested local day.</summary>
    private static string AllDay(int day, string name) =>
        $"{new DateTimeOffset(new DateTime(2026, 12, day)):yyyy-MM-dd HH:mm zzz} - {new DateTimeOffset(new DateTime(2026, 12, day + 1)):yyyy-MM-dd HH:mm zzz} | {Group} | {name} (inactive)";

    [Fact]
    // Events in the mailbox's time, kept when they touch the day and clipped to it; an all-day
    // event only on its own day, inactive; names with location and categories; one group.
    public async Task DayViewAndSearchReadTheStoredTokensCalendarAndNoTokenGivesTheWizardError()
    {
        var type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
        // The token is valid until this time tomorrow in UTC, so it counts as unexpired for the
        // whole test.
        string[] token = { "AccessToken=tok-365", $"ValidUntilUtc={DateTime.UtcNow.AddDays(1):yyyy-MM-dd'T'HH:mm:ss'Z'}" };
        await using var server = await StandInServer.Start(Data);
        // The loader is pointed at the local server. The setting stays for the rest of the test
        // process.
        Environment.SetEnvironmentVariable("GRAPH_BASE_URI", server.Address + "/v1.0/");

        // Standup at 01:00 UTC is 10:00 in Tokyo. Late call runs 23:30 to 00:30, so it is cut at
        // midnight. Early ends at 00:00 on the 14th, so it touches the day as a zero-length span.
        // Outside falls at 12:00 on the 15th, and Other holiday belongs to the 13th, so both are
        // left out.
        Assert.Equal(new[]
        {
            $"2026-12-14 10:00 +09:00 - 2026-12-14 10:15 +09:00 | {Group} | Standup (Room 2) (Categories: Work, Team)",
            $"2026-12-14 23:30 +09:00 - 2026-12-15 00:00 +09:00 | {Group} | Late call",
            $"2026-12-14 00:00 +09:00 - 2026-12-14 00:00 +09:00 | {Group} | Early",
            AllDay(14, "Holiday"),
        }, Run(new[] { "dayview", type, "2026-12-14" }.Concat(token).ToArray()));

        // Days come newest first. Within a day the all-day event leads, then timed events latest
        // first. Early appears once for each day it touches, clipped to each: 23:00 to 00:00 on
        // the 13th, and zero length on the 14th.
        Assert.Equal(new[]
        {
            AllDay(14, "Holiday"),
            $"2026-12-14 23:30 +09:00 - 2026-12-15 00:00 +09:00 | {Group} | Late call",
            $"2026-12-14 10:00 +09:00 - 2026-12-14 10:15 +09:00 | {Group} | Standup (Room 2) (Categories: Work, Team)",
            $"2026-12-14 00:00 +09:00 - 2026-12-14 00:00 +09:00 | {Group} | Early",
            AllDay(13, "Other holiday"),
            $"2026-12-13 23:00 +09:00 - 2026-12-14 00:00 +09:00 | {Group} | Early",
            $"2026-12-12 13:00 +09:00 - 2026-12-12 14:00 +09:00 | {Group} | Review",
        }, Run(new[] { "search", type, "2026-12-12", "2026-12-14" }.Concat(token).ToArray()));

        // Without token arguments, the only output line is the error that asks for the wizard
        // connection.
        Assert.Equal("error: Exception: Connect to Office 365 from wizard", Run("dayview", type, "2026-12-14").Single());
    }
}
