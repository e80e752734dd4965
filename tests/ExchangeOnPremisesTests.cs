using System.Diagnostics;
using ClientPlugins.Timelines.ExchangeCalendar;

namespace Tests;

public class ExchangeOnPremisesTests
{
    private const string Data = """
        { "ews": { "userName": "ann@example.com", "password": "secret", "items": [
          { "id": "x1", "subject": "Standup", "start": "2026-12-14T08:00:00Z", "end": "2026-12-14T08:15:00Z", "location": "Room 2", "categories": ["Work", "Team"] },
          { "id": "x2", "subject": "Night shift", "start": "2026-12-14T22:00:00Z", "end": "2026-12-15T02:00:00Z" },
          { "id": "x3", "subject": "Holiday", "start": "2026-12-14T00:00:00Z", "end": "2026-12-15T00:00:00Z", "isAllDay": true },
          { "id": "x4", "subject": "Next holiday", "start": "2026-12-15T00:00:00Z", "end": "2026-12-16T00:00:00Z", "isAllDay": true },
          { "id": "x5", "subject": "Review", "start": "2026-12-15T14:00:00Z", "end": "2026-12-15T15:00:00Z" } ] } }
        """;

    /// <summary>
    /// The example as its own process: the stand-in's certificate is trusted through SSL_CERT_FILE,
    /// which the process reads at its start.
    /// </summary>
    private static string[] RunExample(string certificate, string ewsUrl, params string[] args)
    {
        // Standard error is redirected as well, so an error from the example stays out of the test
        // host's output.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // The example's own build, beside this one: example/bin/<configuration>/<framework>.
        var exampleDirectory = AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("example", "bin"));
        start.ArgumentList.Add(Path.Combine(exampleDirectory, "example.dll"));
        // Each run gets a fresh, empty data directory, so one run cannot see another run's stored
        // state.
        new[] { "--data", Directory.CreateTempSubdirectory().FullName }.Concat(args).ToList().ForEach(start.ArgumentList.Add);
        start.Environment["SSL_CERT_FILE"] = certificate;
        start.Environment["EWS_URL"] = ewsUrl;
        using var process = Process.Start(start);
        // Standard error is drained in the background while standard output is read to its end;
        // reading both one after the other could block once the child fills the unread pipe.
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Lines starting with "Plugins." are dropped, so the expected arrays list only the
        // remaining lines.
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(line => !line.StartsWith("Plugins.")).ToArray();
    }

    private static string Line(DateTime start, DateTime end, string name) =>
        $"{new DateTimeOffset(start):yyyy-MM-dd HH:mm zzz} - {new DateTimeOffset(end):yyyy-MM-dd HH:mm zzz} | Exchange calender group #D91E18 | {name}";

    /// <summary>
    /// Converted to local time because the output is in the machine's zone; the zzz offset in Line
    /// then matches wherever the test runs.
    /// </summary>
    private static DateTime Utc(int day, int hour, int minute = 0) => new DateTime(2026, 12, day, hour, minute, 0, DateTimeKind.Utc).ToLocalTime();

    [Fact]
    // Events in local time, clipped to the day, those of other days left out; an all-day event only
    // on its own day, inactive.
    public async Task DayViewReadsTheCalendarWithTheStoredCredentialsAndWrongOnesGiveTheServiceError()
    {
        var certificate = Path.Combine(Directory.CreateTempSubdirectory().FullName, "server.pem");
        await using var server = await StandInServer.Start(Data, "https://127.0.0.1:0", certificate);
        var ews = server.Address + "/EWS/Exchange.asmx";
        var type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

        // The all-day event comes first and spans local midnight to midnight. The night shift is
        // cut at the end of the 14th.
        Assert.Equal(new[]
        {
            Line(new DateTime(2026, 12, 14), new DateTime(2026, 12, 15), "Holiday (inactive)"),
            Line(Utc(14, 8), Utc(14, 8, 15), "Standup (Room 2) (Categories: Work, Team)"),
            Line(Utc(14, 22), new DateTime(2026, 12, 15), "Night shift"),
        }, RunExample(certificate, ews, "dayview", type, "2026-12-14", "Url=ann@example.com", "Credentials=secret"));

        // A rejected password yields a single line, the service's error.
        Assert.StartsWith("error: MessageSecurityException: The HTTP request is unauthorized",
            RunExample(certificate, ews, "dayview", type, "2026-12-14", "Url=ann@example.com", "Credentials=wrong").Single());
    }
}
