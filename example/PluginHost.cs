using System.Reflection;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.Timelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace Example;

/// <summary>
/// Does the host program's part: runs each part's service configurators on one service collection
/// beside the host stand-in's services, then creates each part's [Plugin] classes, and keeps, per
/// part, whether it loaded or the error that stopped it.
/// </summary>
public sealed class PluginHost
{
    /// <summary>
    /// Parts load, and are reported, in this order.
    /// </summary>
    public static readonly string[] Parts =
    {
        "ClientPlugins.Timelines.ExchangeCalendar",
        "ClientPlugins.Timelines.GoogleCalendar",
        "ClientPlugins.Timelines.OutlookCalendar",
        "Plugins.CustomTitle",
        "Plugins.FileExplorer",
        "Plugins.MsProject",
        "Plugins.Socket",
    };

    public IServiceProvider Services { get; }

    public TimelineEntityFactory Timelines { get; } = new();

    public SourceTypeRegistry SourceTypes { get; } = new();

    /// <summary>One line per part: "name: loaded" or why not.</summary>
    public List<string> Report { get; } = new();

    public PluginHost(string dataRoot, IReadOnlyDictionary<string, string> settings)
    {
        var services = new ServiceCollection();
        // Host services are added before any part's configurator runs, so a part that registers
        // one again overrides it: the last registration wins when one instance is resolved.
        services.AddSingleton(new GlobalAppSettings(dataRoot, settings));
        services.AddSingleton<ITimelineTypeRegistry>(Timelines);
        services.AddSingleton<ITimelineFactory>(Timelines);
        services.AddSingleton<ITimelineEntityFactory>(Timelines);
        services.AddSingleton<ISourceTypeRegistry>(SourceTypes);
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<ITimelineEditorViewFactory, TimelineEditorViewFactory>();
        services.AddSingleton<IPE>();
        services.AddSingleton<TimelinesMessageClient>();

        var status = new string[Parts.Length];
        var contexts = new PluginContext[Parts.Length];
        var assemblies = new Assembly[Parts.Length];
        // Configurators are created before any container exists, so they can get their
        // PluginContext and nothing else from the container.
        var empty = new ServiceCollection().BuildServiceProvider();
        for (var i = 0; i < Parts.Length; i++)
        {
            try
            {
                // A part that cannot be found is reported as not loaded, and the others still
                // load.
                assemblies[i] = Assembly.Load(Parts[i]);
                contexts[i] = new PluginContext
                {
                    AssemblyDir = Path.GetDirectoryName(assemblies[i].Location),
                    ContentDir = Path.Combine(dataRoot, Parts[i]),
                    Spec = Parts[i],
                };
                // If a configurator throws, what it and earlier configurators of the part
                // registered stays in the collection.
                foreach (var type in LoadableTypes(assemblies[i]).Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var configurator = (IServiceConfigurator)ActivatorUtilities.CreateInstance(new PartServices(empty, contexts[i]), type);
                    configurator.ConfigureServices(services);
                }
                status[i] = "loaded";
            }
            catch (Exception exception)
            {
                status[i] = $"not loaded: {Describe(exception)}";
            }
        }

        // Built once, after every part has configured, so one part's plugins can use services that
        // another part registered.
        Services = services.BuildServiceProvider();
        for (var i = 0; i < Parts.Length; i++)
        {
            // Parts whose configurators failed create no plugins.
            if (status[i] != "loaded")
            {
                continue;
            }
            foreach (var type in LoadableTypes(assemblies[i]).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
            {
                try
                {
                    // A failing class does not stop the part's other classes; the status keeps the
                    // last failure.
                    ActivatorUtilities.CreateInstance(new PartServices(Services, contexts[i]), type);
                }
                catch (Exception exception)
                {
                    status[i] = $"services registered, but {type.Name} not created: {Describe(exception)}";
                }
            }
        }
        Report.AddRange(Parts.Select((part, i) => $"{part}: {status[i]}"));
    }

    // The WPF-side types of a part cannot be loaded on a machine without WPF; the others can.
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            // Types that failed to load are null in this array.
            return exception.Types.Where(type => type != null);
        }
    }

    public static string Describe(Exception exception)
    {
        // The innermost exception, so a TargetInvocationException from reflection reports its
        // cause.
        var inner = exception.GetBaseException();
        return $"{inner.GetType().Name}: {inner.Message}";
    }

    /// <summary>
    /// The services as one part sees them: with its own PluginContext, and a factory for each
    /// Func&lt;T&gt; asked for, as the host's container gives.
    /// </summary>
    private sealed class PartServices(IServiceProvider services, PluginContext context) : IServiceProvider
    {
        public object GetService(Type serviceType) =>
            serviceType == typeof(PluginContext) ? context
            : serviceType == typeof(IServiceProviderIsService) ? null
            : serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(Func<>)
                ? typeof(PartServices).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(serviceType.GenericTypeArguments).Invoke(null, new object[] { services })
            : services.GetService(serviceType);

        /// <summary>
        /// Resolves on each call, so a missing service throws only when the factory is used, not
        /// when the part is created.
        /// </summary>
        private static Func<T> Factory<T>(IServiceProvider services) => () => services.GetRequiredService<T>();
    }
}
