/*
 * Registers MsProjectRetriever as the IDocumentRetreiver implementation with the dependency
 * injection container.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.MsProject
{
    public class MsProjectPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // As a singleton, one shared instance serves every resolution.
            services.AddSingleton<IDocumentRetreiver, MsProjectRetriever>();
        }
    }
}
