// Stand-in for the calendar servers: one ASP.NET Core program that answers, from a JSON data file,
// the requests that the calendar parts send. Each answer is computed from the data and the request.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static partial class CalendarServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? throw new ArgumentException("--data <file> is required")));
        if (builder.Configuration["cert"] is string certificateFile)
        {
            var certificate = CreateCertificate(certificateFile);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        }
        var app = builder.Build();

        // Every request is logged with what it was authorized with.
        app.Use(async (context, next) =>
        {
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} authorization: {context.Request.Headers.Authorization}");
            await next();
        });

        MapGoogle(app, data["google"]);
        MapGraph(app, data["graph"]);
        MapEws(app, data["ews"]);
        return app;
    }

    private static void MapGoogle(WebApplication app, JsonNode google)
    {
        var calendars = google?["calendars"]?.AsArray() ?? new JsonArray();
        var api = app.MapGroup("/calendar/v3").AddEndpointFilter(RequireBearerToken);
        api.MapGet("/colors", () => new JsonObject { ["calendar"] = google?["colors"]?.DeepClone() });
        api.MapGet("/users/me/calendarList", () => new JsonObject
        {
            ["items"] = new JsonArray(calendars.Select(calendar =>
            {
                var entry = calendar.DeepClone().AsObject();
                entry.Remove("events");
                return (JsonNode)entry;
            }).ToArray())
        });
        api.MapGet("/calendars/{calendarId}/events", (string calendarId, DateTimeOffset? timeMin, DateTimeOffset? timeMax) =>
        {
            var calendar = calendars.FirstOrDefault(c => (string)c["id"] == calendarId);
            if (calendar == null)
            {
                return Results.NotFound();
            }
            var zone = TimeZoneInfo.FindSystemTimeZoneById((string)calendar["timeZone"] ?? "UTC");
            var events = (calendar["events"]?.AsArray() ?? new JsonArray())
                .Where(e => (timeMin == null || GoogleTime(e["end"], zone) > timeMin) && (timeMax == null || GoogleTime(e["start"], zone) < timeMax))
                .Select(e => e.DeepClone());
            return Results.Json(new JsonObject { ["items"] = new JsonArray(events.ToArray()) });
        });
    }

    /// <summary>A request without a bearer token is refused.</summary>
    private static async ValueTask<object> RequireBearerToken(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var authorization = context.HttpContext.Request.Headers.Authorization.ToString();
        return authorization.StartsWith("Bearer ") && authorization.Length > "Bearer ".Length ? await next(context) : Results.Unauthorized();
    }

    /// <summary>
    /// The mail calendar service (data: graph.timeZone, graph.events, graph.accessToken): the mailbox's time zone, and the calendar view of the events
    /// whose start is at or after the filter's start and whose end is before its end. Its times are
    /// UTC date-times without an offset.
    /// </summary>
    private static void MapGraph(WebApplication app, JsonNode graph)
    {
        // Where the data names the mailbox's token, a request with another token is refused.
        var me = app.MapGroup("/v1.0/me").AddEndpointFilter(RequireBearerToken).AddEndpointFilter(async (context, next) =>
            graph?["accessToken"] is JsonNode token && context.HttpContext.Request.Headers.Authorization != $"Bearer {token}"
                ? Results.Unauthorized()
                : await next(context));
        me.MapGet("/mailboxSettings/timeZone", () => new JsonObject { ["value"] = (string)graph?["timeZone"] });
        me.MapGet("/calendarView", (HttpRequest request) =>
        {
            var filter = Regex.Match(request.Query["$filter"].ToString(), "^start/dateTime ge '([^']+)' and end/dateTime lt '([^']+)'$");
            if (!filter.Success)
            {
                return Results.BadRequest("$filter must be: start/dateTime ge '<time>' and end/dateTime lt '<time>'");
            }
            var (from, to) = (DateTime.Parse(filter.Groups[1].Value), DateTime.Parse(filter.Groups[2].Value));
            var events = (graph?["events"]?.AsArray() ?? new JsonArray())
                .Where(e => DateTime.Parse((string)e["start"]["dateTime"]) >= from && DateTime.Parse((string)e["end"]["dateTime"]) < to)
                .Select(e => e.DeepClone());
            return Results.Json(new JsonObject { ["value"] = new JsonArray(events.ToArray()) });
        });
    }

    /// <summary>A Google event time: its dateTime, or for an all-day event its date's midnight in the calendar's zone.</summary>
    private static DateTimeOffset GoogleTime(JsonNode time, TimeZoneInfo zone)
    {
        if (time?["dateTime"] != null)
        {
            return DateTimeOffset.Parse((string)time["dateTime"]);
        }
        var midnight = DateTime.Parse((string)time["date"]);
        return new DateTimeOffset(midnight, zone.GetUtcOffset(midnight));
    }
}
