using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    /// <summary>
    /// Both services are singletons, so one loader and one fetcher are shared for the whole
    /// application.
    /// </summary>
    public void ConfigureServices(
        IServiceCollection services)
    {
        services
            .AddSingleton<OutlookCalendarDayViewLoader>();
        services
            .AddSingleton<OutlookCalendarActivityFetcher>();
    }
}
