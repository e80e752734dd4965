/*
 * Hands the host an Outlook calendar timeline type with its factories, plus a matching loader,
 * fetcher, source type and add-timeline page, all from the constructor when the plugin is created
 * with its injected collaborators. Every registration is keyed by one type name string, which is
 * what ties a timeline of this type to its loader and fetcher.
 */
using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using DateTime = System.DateTime;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    /// <summary>
    /// Registers the timeline type, its factories, the day view loader, the activity fetcher, the
    /// source type and the add-timeline page.
    /// </summary>
    public OutlookCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        OutlookCalendarDayViewLoader loader,
        OutlookCalendarActivityFetcher activityFetcher,
        AddOutlookCalendarSourceTimelineWizardPage addTimelinePage)
    {
        // Held in a local that the factory lambda captures, so every timeline the factory builds
        // shares this one TimelineType.
        TimelineType timelineType = null;
        // The name lambda calls the translator each time it runs, so the text is looked up per
        // request rather than once.
        timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey))
            .WithAllowMultipleInstances();
        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName,
            () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, SourceTypeName, t => t.TimelineType.GetDefaultDisplayName()));
        // Entities of this timeline type are created as SingleGroupActivity objects.
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 300)
            .WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
        sourceTypeRegistry.RegisterAddTimelinePage(addTimelinePage);
    }
}
