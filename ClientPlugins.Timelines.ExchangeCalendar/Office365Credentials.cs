using System;
using System.Globalization;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// The Office 365 token shared by the sign-in, the calendar service and the pages: the access
    /// token, its expiry and the serialized token cache with its format.
    /// </summary>
    public class Office365Credentials
    {
        public string AccessToken { get; private set; }

        public DateTimeOffset ValidUntil { get; private set; }

        public byte[] TokenCache { get; private set; }

        public byte[] TokenCacheOffice365 => TokenCache;

        public string TokenCacheFormat { get; private set; }

        public void SetGlobalCredentials(AuthenticationResult result, byte[] tokenCache, string tokenCacheFormat)
        {
            AccessToken = result.AccessToken;
            ValidUntil = result.ExpiresOn;
            TokenCache = tokenCache;
            TokenCacheFormat = tokenCacheFormat;
        }

        /// <summary>Takes the token that the timeline stores.</summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            AccessToken = timeline.AccessToken;
            ValidUntil = DateTimeOffset.Parse(timeline.ValidUntilUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            TokenCache = timeline.SerializedTokenCache?.Select(value => (byte)value).ToArray();
            TokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
