// Stand-in for the host program: the interface through which a part registers its services.
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime;

public interface IServiceConfigurator
{
    void ConfigureServices(IServiceCollection services);
}
