/*
 * Reads calendars and events from the Google Calendar API with read-only OAuth access. Each public
 * call gets a user credential for the timeline key, with tokens kept in a file store under the
 * given path. It then builds a CalendarService that is disposed when the call ends. Calendar
 * colors are fetched once and cached in CalendarColors. GetCalendarEvents fills that cache if it
 * is empty, filters the calendar list by id and turns each calendar's events into a CalendarGroup,
 * while GetCalendarList maps entries into unchecked selection items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using DColor = System.Drawing.Color;
using MColor = System.Windows.Media.Color;
using MBrush = System.Windows.Media.SolidColorBrush;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Token store, created with the fullPath flag set, so keyPath is used as given rather than
        /// as a folder name under the user's application data.
        /// </summary>
        private readonly FileDataStore _store;
        private readonly string         _clientSecret;
        private readonly string         _clientId;

        /// <summary>
        /// Calendar palette keyed by color id; it stays null until GetColors runs, and setting it
        /// back to null makes the next event fetch reload it.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            _clientSecret = "GOUYKO-gmqew98cubg2IWI67dZRyrIHxT_K";
            _clientId     = "1057315030062-bsuki8k8nmp6ipf50buu688l3v2fgqt5.apps.googleusercontent.com";
            _store = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// Get calendar colors
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            // Only the calendar palette from the color response is kept, replacing any earlier
            // cache.
            var creds = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            using var calendarService = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = creds,
                ApplicationName       = "Finkit.Google.Calendar"
            });

            // get colors
            var colors = await calendarService.Colors.Get().ExecuteAsync();
            CalendarColors = colors.Calendar;
        }

        /// <summary>
        /// The timeline key is the user id inside the token store, so each key keeps its own
        /// tokens; if no token is stored for a key, the broker starts interactive authorization.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId     = _clientId,
                        ClientSecret = _clientSecret
                    },
                    new[] { CalendarService.Scope.CalendarReadonly },
                    timelineKey,
                    cancellationToken,
                    _store).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from authorization becomes a plain Exception telling the
                // user to clear the stored token files, and the original exception is not kept as
                // the inner one.
                throw new Exception("Please delete all files in 'manictime/plugindata/googlecalendar' and try again.");
            }
        }

        /// <summary>
        /// Get events from all calendars
        /// </summary>
        public async Task<CalendarGroup[]> GetCalendarEvents(
            string    timelineKey, 
            DateTime  from, 
            DateTime  to, 
            string[]  calendarIds)
        {
            // Colors are loaded lazily on the first event fetch and reused after that.
            if (CalendarColors == null)
                await GetColors(timelineKey);
            var creds = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            using var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = creds,
                ApplicationName       = "Finkit.Google.Calendar"
            });
            
            var groups  = new List<CalendarGroup>();
            var calList = await service.CalendarList.List().ExecuteAsync();
            // A null calendarIds selects every calendar, while an empty array selects none.
            var selectedCalendars = calList.Items.Where((c) => calendarIds?.Contains(c.Id) ?? true);
            
            foreach (var calEntry in selectedCalendars)
            {
                // Calendars are queried one after another, one request each.
                var evts = await GetCalendarEvents(service, calEntry.Id, from, to);
                // If a calendar's ColorId is not a key in the cached palette, the lookup throws.
                // Each event's times are read using its calendar's time zone.
                var cal = new CalendarGroup
                {
                    Id          = calEntry.Id,
                    Title       = calEntry.Summary,
                    Color       = CalendarColors[calEntry.ColorId].Background.ToRgb(),
                    CalendarEvents = evts.Items.Select((evt) => CalendarEvent.FromGoogleEvent(evt, calEntry.TimeZone)).ToArray()
                };

                groups.Add(cal);
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Get calendar events from one specific calendar
        /// </summary>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // With SingleEvents set, recurring events come back as separate instances within
            // TimeMin and TimeMax.
            request.SingleEvents = true;
            return await request.ExecuteAsync();
        }

        /// <summary>
        /// Get calendar list
        /// </summary>
        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            using var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = "Finkit.Google.Calendar"
            });
            
            var calList = await service.CalendarList.List().ExecuteAsync();

            return calList.Items.Select(AsGoogleCalendarListItem).ToArray();
        }

        /// <summary>
        /// Copies the channels into a WPF color, for example 0xFF336699 becomes A=255, R=0x33,
        /// G=0x66, B=0x99.
        /// </summary>
        private MColor ConvertColor(int argb)
        {
            var col = DColor.FromArgb(argb);
            return MColor.FromArgb(col.A, col.R, col.G, col.B);
        }
        
        private GoogleCalendarListItem AsGoogleCalendarListItem(CalendarListEntry calendarListEntry)
        {
            // Items always start unchecked, so the caller sets the selection state.
            return new GoogleCalendarListItem
            {
                IsChecked       = false,
                Summary         = calendarListEntry.Summary,
                Id              = calendarListEntry.Id,
                Description     = calendarListEntry.Description,
                BackgroundColor = new MBrush(ConvertColor(calendarListEntry.BackgroundColor.ToArgb())),
            };
        }
    }
}
