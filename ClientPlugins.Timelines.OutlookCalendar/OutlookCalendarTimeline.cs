/*
 * Timeline that keeps its settings, the chosen calendars and a categories flag, in the base
 * class's property bag under string keys rather than in fields. Both getters fill a missing entry
 * with a default and write it back through the setter, so a fresh timeline reads an empty list and
 * false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        get
        {
            var values = GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
            if (values == null)
            {
                values = OutlookCalendars = new List<OutlookCalendar>();
            }

            return values;
        }
        set => Properties["OutlookCalendars"] = value;
    }

    public bool UseCategories
    {
        get
        {
            var value = GetPropertyValueOrDefault<bool?>("UseCategories");
            if (value == null)
            {
                value = UseCategories = false;
            }

            // The value is non-null by now, so this returns the stored flag.
            return value.GetValueOrDefault();
        }
        set => Properties["UseCategories"] = value;
    }

    public OutlookCalendarTimeline(
        TimelineType timelineType,
        string typeName,
        string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
