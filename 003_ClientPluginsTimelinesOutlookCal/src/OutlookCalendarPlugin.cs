using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.ActivityFetchers;
using Finkit.ManicTime.Plugins.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using DateTime = System.DateTime;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// Key for the plugin's translated display name, not the name itself.
    /// </summary>
    private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

    /// <summary>
    /// Source and timeline type share one name string; changing either alters the type name stored
    /// or looked up by the host.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";
}
