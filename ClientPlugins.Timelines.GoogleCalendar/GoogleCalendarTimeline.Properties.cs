/*
 * Exposes a group color and a list of calendars to show as typed properties. Each one reads and
 * writes the inherited Properties store.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get { return GetPropertyValueOrDefault<int>(nameof(GroupColor)); }
            // The key comes from nameof, so renaming the property also changes the key it is
            // stored under.
            set { Properties[nameof(GroupColor)] = value; }
        }

        public string[] CalendarsToShow
        {
            get { return GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow)); }
            set { Properties[nameof(CalendarsToShow)] = value; }
        }
    }
}
