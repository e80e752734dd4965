/*
 * Reads calendar events and the mailbox time zone from the calendar service's HTTP API, after
 * making sure the shared credentials hold a usable access token. Both public getters build a URL
 * on GraphBaseUri and pass it to SendAsync, which refreshes tokens, issues an authorized GET and
 * throws on any non-success status. The credentials object is shared state: the token step updates
 * it, and the request then reads the new token from it. When a timeline is passed and tokens were
 * renewed, the fresh token is copied into that timeline and saved.
 */
using System.Net.Http.Headers;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonException = Newtonsoft.Json.JsonException;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        /// <summary>The calendar service's address: the setting GRAPH_BASE_URI, else the service's own.</summary>
        private static string GraphBaseUri => Environment.GetEnvironmentVariable("GRAPH_BASE_URI") ?? "https://graph.microsoft.com/v1.0/";

        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _globCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;

        public Office365CalendarService(
            Office365Credentials globCredentials,
            Office365Authentication authentication,
            TimelinesMessageClient timelinesMessageClient)
        {
            _globCredentials = globCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
        }

        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to,
            ExchangeCalendarTimeline timeline = null)
        {
            // Bounds are written in round-trip "o" format; an event is kept only if it starts at
            // or after from and ends strictly before to, so one ending exactly at to is dropped.
            var suffix =
                $"$select=subject,start,originalStartTimeZone,end,originalEndTimeZone,location,organizer,attendees,categories&$filter=start/dateTime ge '{from:o}' and end/dateTime lt '{to:o}'";
            var url =
                $"{GraphBaseUri}me/calendarView/?{suffix}";

            var result = await SendAsync(url, timeline).ConfigureAwait(false);
            // The items sit under the response's "value" property; if it is absent the method
            // returns null rather than an empty array.
            var json = JToken.Parse(result)["value"];

            return json != null ? JsonConvert.DeserializeObject<Office365CalendarItem[]>(json.ToString(), JsonSettings.Default) : null;
        }

        public async Task<Office365TimeZoneSetting> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            var url = GraphBaseUri + "me/mailboxSettings/timeZone/";

            var result = await SendAsync(url, timeline).ConfigureAwait(false);

            // Only the DTO's value field is passed on to the setting object.
            return
                new Office365TimeZoneSetting(
                    JsonConvert.DeserializeObject<Office365TimeZoneSettingDto>(result, JsonSettings.Default).value);
        }

        public async Task<string> SendAsync(string url, ExchangeCalendarTimeline timeline = null)
        {
            // Must run before the header is built, since a refresh replaces the access token on
            // the shared credentials.
            await EnsureAccessTokensAsync(timeline).ConfigureAwait(false);

            var authenticationHeader = new AuthenticationHeaderValue("Bearer", this._globCredentials.AccessToken);

            // A new client is created per request and disposed when the method returns.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("X-AnchorMailbox", "calendar.user@mailbox.example");
            client.DefaultRequestHeaders.Authorization = authenticationHeader;
            
            var response = await client.GetAsync(url).ConfigureAwait(false);
            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // The message carries the response body, the URL and the status code.
                throw new Exception($"{result}\nUrl: {url}\nRespnse: {response.StatusCode}");
            }
            return result;
        }

        private async Task EnsureAccessTokensAsync(ExchangeCalendarTimeline timeline)
        {
            // Refresh access tokens if needed.
            if (_globCredentials.ValidUntil < DateTimeOffset.UtcNow.AddMinutes(5))
            {
                // Check if this is first run.
                if (_globCredentials.TokenCache == null)
                {
                    // An empty token cache means no prior sign-in, so a full authentication runs
                    // instead of a silent refresh.
                    await _authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
                }

                // Without a timeline the renewed token stays only on the shared credentials.
                // Example: ValidUntil 12:03 at 12:00 UTC is earlier than 12:05, so tokens are
                // renewed before this check.
                if (timeline != null)
                {
                    UpdateAndSaveToken(timeline);
                }
            }
        }

        private void UpdateAndSaveToken(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntil);
            // Each token cache element is cast to int before it is stored on the timeline.
            timeline.SerializedTokenCache = _globCredentials.TokenCache.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = _globCredentials.TokenCacheFormat;

            // Waits for the save, then copies the returned timestamp so the timeline in memory
            // matches the stored copy.
            var saved = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = saved.Timestamp;
        }
    }
}
