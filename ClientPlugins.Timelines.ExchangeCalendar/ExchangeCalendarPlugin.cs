/*
 * Registers the calendar timeline with the host when the plugin is constructed. The registrations
 * are a timeline type that allows multiple instances, a factory that builds calendar timelines,
 * and an entity factory for single-group activities. They also include the day view loader, the
 * activity fetcher, the source type offered when adding a timeline, and the wizard view model
 * factory. All of them are keyed by the same timeline type name. The loader, fetcher and wizard
 * factory arrive through constructor injection, configured by the plugin's service configurator.
 */
using System.Runtime.CompilerServices;
using System.Xaml.Schema;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Application;
using TimelineEntityFactory = Finkit.ManicTime.Plugins.Timelines.TimelineEntityFactory;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    #region ExchangeCalendarPlugin class
    /// <summary>
    /// ExchangeCalendar loader class
    /// Contains object factories for managing activities and day view-related objects
    /// </summary>
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        #region const values

        internal const string ExchangeCalendarNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        #endregion

        /// <summary>
        /// ExchangeCalendarPlugin constructor.
        /// It registers the timeline type, its factories, the day view loader, the activity fetcher,
        /// the source type and the add timeline wizard.
        /// </summary>
        public ExchangeCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // Declared first so the factory lambda below captures it; every timeline the factory
            // creates shares this one TimelineType.
            TimelineType timelineType = null;

            // The name is passed as a lambda, so the translation is looked up when the lambda is
            // called rather than once here.
            timelineType = new TimelineType(pluginContext.Spec,
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => translator.GetTranslation(ExchangeCalenderHelpTexts.TimelineTypeNameTranslationKey))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each call builds a new timeline whose default display name comes from the timeline
            // type; SourceTypeName is used only here.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    (t =>
                    {
                        return t.TimelineType.GetDefaultDisplayName();
                    })));

            // Entities stored for this timeline type are created as new SingleGroupActivity
            // instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            // The loader and the fetcher are single instances from the service container, shared
            // by every timeline of this type.
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);

            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                exchangeCalendarActivityFetcher);

            // The source type carries a translated name, a help topic, an icon and a translated
            // description.
            sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation(ManicTime.Application.ExchangeCalendarPluginResources.ExchangeCalenderSource),
                    300
                )
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path(ManicTime.Application.ApplicationResources.exch_32)
                .WithGetDescription(() => translator.GetTranslation(ExchangeCalenderHelpTexts.TimelineTypeDescriptionTranslationKey)));

            // The factory is passed through rather than invoked, so the wizard gets a new view
            // model each time, matching its transient registration.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                createAddExchangeCalendarSourceTimelineViewModel
            );
        }
    }
    #endregion ExchangeCalendarPlugin class
}
