using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
#pragma warning disable CA1034 // Nested types should not be visible
    /// <summary>
    /// Source and timeline type share one identifier string; whatever uses them must agree on it.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
#pragma warning restore CA1034 // Nested types should not be visible

    /// <summary>
    /// Key for the plugin's localized display name.
    /// </summary>
    private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";
}
