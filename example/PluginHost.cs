using System.Reflection;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace Example;

/// <summary>
/// Does the host program's part: runs each part's service configurators on one service collection
/// and keeps, per part, whether it loaded or the error that stopped it.
/// </summary>
public sealed class PluginHost
{
    public static readonly string[] Parts =
    {
        "Plugins.FileExplorer",
        "Plugins.MsProject",
        "Plugins.Socket",
    };

    public IServiceProvider Services { get; }

    /// <summary>One line per part: "name: loaded" or "name: not loaded: reason".</summary>
    public List<string> Report { get; } = new();

    public PluginHost()
    {
        var services = new ServiceCollection();
        var loaded = new List<string>();
        foreach (var part in Parts)
        {
            try
            {
                var assembly = Assembly.Load(part);
                var empty = new ServiceCollection().BuildServiceProvider();
                foreach (var type in assembly.GetTypes().Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var configurator = (IServiceConfigurator)ActivatorUtilities.CreateInstance(empty, type);
                    configurator.ConfigureServices(services);
                }
                loaded.Add(part);
            }
            catch (Exception exception)
            {
                Report.Add($"{part}: not loaded: {Describe(exception)}");
            }
        }
        Services = services.BuildServiceProvider();
        Report.InsertRange(0, loaded.Select(part => $"{part}: loaded"));
    }

    public static string Describe(Exception exception)
    {
        var inner = exception.GetBaseException();
        return $"{inner.GetType().Name}: {inner.Message}";
    }
}
