// A small working replacement for the calendar API client (not served): the service, its three
// read requests and the data they return, on Google.Apis' service and request classes, which do
// the credential and HTTP work. Its base address is the setting GOOGLE_CALENDAR_BASE_URI.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public const string DefaultBaseUri = "https://www.googleapis.com/calendar/v3/";

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarService(Initializer initializer) : base(initializer)
        {
            Colors = new ColorsResource(this);
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public ColorsResource Colors { get; }
        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public override string Name => "calendar";
        /// <summary>
        /// When the setting GOOGLE_CALENDAR_BASE_URI is present, its address replaces the default
        /// one. The real client takes no address from the environment; it uses the initializer's
        /// override or the default.
        /// </summary>
        public override string BaseUri => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI") ?? DefaultBaseUri;
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => Array.Empty<string>();
    }

    /// <summary>A GET of one path of the calendar API.</summary>
    public class CalendarRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        public CalendarRequest(IClientService service, string restPath) : base(service)
        {
            RestPath = restPath;
            InitParameters();
        }

        public override string MethodName => "get";
        public override string RestPath { get; }
        public override string HttpMethod => "GET";
    }

    public class ColorsResource(IClientService service)
    {
        public CalendarRequest<Colors> Get() => new(service, "colors");
    }

    public class CalendarListResource(IClientService service)
    {
        public CalendarRequest<CalendarList> List() => new(service, "users/me/calendarList");
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            public DateTime? TimeMin { get; set; }

            public DateTime? TimeMax { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMinText => Rfc3339(TimeMin);

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMaxText => Rfc3339(TimeMax);

            private static string Rfc3339(DateTime? time) => time == null ? null : new DateTimeOffset(time.Value).ToString("yyyy-MM-dd'T'HH:mm:ssK");

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                // Only these three query parameters are sent. The real list request also carries
                // paging, ordering and other filters.
                foreach (var name in new[] { "singleEvents", "timeMin", "timeMax" })
                {
                    RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
                }
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
        public string Foreground { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
        public string TimeZone { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    /// <summary>A date-time with its offset, or for an all-day event a date alone (yyyy-MM-dd).</summary>
    public class EventDateTime
    {
        public string Date { get; set; }
        public DateTimeOffset? DateTime { get; set; }
        public string TimeZone { get; set; }
    }
}
