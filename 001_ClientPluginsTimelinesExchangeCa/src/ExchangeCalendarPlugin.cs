using System.Runtime.CompilerServices;
using System.Xaml.Schema;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Services.Logging;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Files;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Validation.Validators;
using ManicTime.Application;
using TimelineEntityFactory = Oblatix.ManicTime.Plugins.Timelines.TimelineEntityFactory;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Client;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Common;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Common;
using Oblatix.ManicTime.Shared.ExtensionMethods;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ManicTime.Core.Infrastructure.DependencyInjection;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    #region ExchangeCalendarLoaderPlugin class
    /// <summary>
    /// ExchangeCalendar loader class
    /// Contains object factories for managing activities and day view-related objects
    /// </summary>
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        #region const values

        private const string ExchangeCalendarNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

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
            // Declared before assignment so the timeline factory lambda below can capture it.
            TimelineType timelineType = null;

            // Multiple instances are allowed, so a user can add more than one calendar timeline.
            timelineType = new TimelineType(pluginContext.Spec,
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => translator.GetTranslation(ExchangeCalenderHelpTexts.TimelineTypeNameTranslationKey))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each new timeline is created with the shared type and the constant names, and its
            // display name comes from the type default.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    (t =>
                    {
                        return t.TimelineType.GetDefaultDisplayName();
                    })));

            // Entities on this timeline are single-group activities, matching the single group the
            // importer creates.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

            // The day view loader, activity fetcher, source type and wizard are all registered
            // under the timeline type name, so that name is the lookup key for each.
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);

            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                exchangeCalendarActivityFetcher);

            // The source type carries a translated name, a sort value of 300, a help topic, a 32
            // pixel icon and a translated description.
            sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation(ManicTime.Application.ExchangeCalendarPluginResources.ExchangeCalenderSource),
                    300
                )
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path(ManicTime.Application.ApplicationResources.exch_32)
                .WithGetDescription(() => translator.GetTranslation(ExchangeCalenderHelpTexts.TimelineTypeDescriptionTranslationKey)));

            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                createAddExchangeCalendarSourceTimelineViewModel
            );
        }
    }
    #endregion ExchangeCalendarLoaderPlugin class
}
