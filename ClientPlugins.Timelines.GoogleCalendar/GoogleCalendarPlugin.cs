/*
 * Registers the Google Calendar timeline with ManicTime when the plugin is constructed with its
 * dependencies. Every registration is keyed by TimelineTypeName, which holds the same string as
 * SourceTypeName, so the registries can link the timeline type, its factories, the loader, the
 * fetcher and the add-timeline view model. The timeline type and the source type both take their
 * display name from the same translation key.
 */
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
#pragma warning disable CA1034 // Nested types should not be visible
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";
#pragma warning restore CA1034 // Nested types should not be visible

    private const string PluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

    /// <summary>
    /// Registers the timeline type, its factories, the day view loader, the activity fetcher, the
    /// source type and the add-timeline view model.
    /// </summary>
    public GoogleCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        GoogleCalendarDayViewLoader loader,
        GoogleCalendarActivityFetcher activityFetcher,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel)
    {
        // The factory lambda below captures this variable, so every GoogleCalendarTimeline it
        // creates shares the one TimelineType instance registered here.
        TimelineType timelineType = null;
        timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginNameKey))
            .WithAllowMultipleInstances();
        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName,
            () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, SourceTypeName, t => t.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameKey), 300)
            .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
    }
}
