using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    /// <summary>
    /// All three services are singletons, so one loader, one fetcher and one add-timeline page
    /// are shared for the whole application.
    /// </summary>
    public void ConfigureServices(
        IServiceCollection services)
    {
        services
            .AddSingleton<OutlookCalendarDayViewLoader>();
        services
            .AddSingleton<OutlookCalendarActivityFetcher>();
        services
            .AddSingleton<Wizard.AddOutlookCalendarSourceTimelineWizardPage>();
    }
}
