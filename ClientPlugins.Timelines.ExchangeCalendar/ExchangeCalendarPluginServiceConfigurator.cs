/*
 * Registers the plugin's services with the dependency container. The Office 365 authentication,
 * calendar service, credentials, activity fetcher and day view loader are single shared instances.
 * The add-timeline view model is created anew each time it is resolved.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<Office365Credentials>();
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        }
    }
}
