/*
 * Extends the host's Timeline with typed accessors that keep each setting in the inherited
 * Properties dictionary under a fixed string key, not in fields of this class. Getters read
 * through GetPropertyValueOrDefault, and setters overwrite the entry for the same key. The values
 * held are a display colour, a calendar identifier and sign-in state: an access token, a
 * serialized token cache with its format name, and an expiry kept as text. The constructor only
 * forwards its arguments to the base class.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get
            {
                // Key strings differ in case between properties ("color" but "ValidUntilUtc"), and
                // renaming any key would stop values already stored under the old key from being
                // found.
                return this.GetPropertyValueOrDefault<int>("color");
            }
            set
            {
                this.Properties["color"] = value;
            }
        }

        public string AccessToken
        {
            get
            {
                return this.GetPropertyValueOrDefault<string>("accessToken");
            }
            set
            {
                this.Properties["accessToken"] = value;
            }
        }

        /// <summary>
        /// Typed as an int array, while the authentication code handles the cache as a byte array;
        /// this class does no conversion between the two.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get
            {
                return this.GetPropertyValueOrDefault<int[]>("serializedTokenCache");
            }
            set
            {
                this.Properties["serializedTokenCache"] = value;
            }
        }

        /// <summary>
        /// The expiry is a plain string, so callers must format and parse the UTC time themselves.
        /// </summary>
        public string ValidUntilUtc
        {
            get
            {
                return this.GetPropertyValueOrDefault<string>("ValidUntilUtc");
            }
            set
            {
                this.Properties["ValidUntilUtc"] = value;
            }
        }

        public string SerializedTokenCacheFormat
        {
            get
            {
                return this.GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            }
            set
            {
                this.Properties["SerializedTokenCacheFormat"] = value;
            }
        }

        public string ExchangeCalendarId
        {
            get
            {
                return this.GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            }
            set
            {
                this.Properties["ExchangeCalendarId"] = value;
            }
        }

        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
