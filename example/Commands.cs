using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Example;

/// <summary>The example's commands; each prints one line per item.</summary>
public static class Commands
{
    public const string Usage = "usage: [--data <folder>] [--set name=value ...] plugins | document <process> <window title> [process id] | status <process> <process id>";

    public static int Run(string[] args, TextWriter output)
    {
        var dataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PluginsExample");
        var settings = new Dictionary<string, string>();
        var rest = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataRoot = args[++i];
            }
            else if (args[i] == "--set" && i + 1 < args.Length && args[i + 1].Contains('='))
            {
                var setting = args[++i].Split('=', 2);
                settings[setting[0]] = setting[1];
            }
            else
            {
                rest.Add(args[i]);
            }
        }
        args = rest.ToArray();
        if (args.Length == 0)
        {
            output.WriteLine(Usage);
            return 2;
        }
        var host = new PluginHost(dataRoot, settings);
        if (args[0] == "plugins")
        {
            host.Report.ForEach(output.WriteLine);
            foreach (var retriever in Retrievers(host))
            {
                output.WriteLine($"document retriever {retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder}: {retriever.GetType().FullName}");
            }
            foreach (var provider in host.Services.GetServices<IApplicationStatusProvider>())
            {
                output.WriteLine($"status provider: {provider.GetType().FullName}");
            }
            return 0;
        }
        host.Report.Where(line => !line.EndsWith(": loaded")).ToList().ForEach(output.WriteLine);
        switch (args)
        {
            case ["document", var process, var title, ..]:
                var application = new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = args.Length > 3 ? int.Parse(args[3]) : null };
                foreach (var retriever in Retrievers(host))
                {
                    try
                    {
                        var document = retriever.GetDocument(application);
                        if (document != null)
                        {
                            output.WriteLine($"{retriever.GetType().Name}: document {document.DocumentName} | group {document.DocumentGroupName} | type {document.DocumentType}");
                            return 0;
                        }
                    }
                    catch (Exception exception)
                    {
                        output.WriteLine($"{retriever.GetType().Name}: error: {PluginHost.Describe(exception)}");
                    }
                }
                output.WriteLine("no document");
                return 0;
            case ["status", var process, var processId]:
                var active = new ActiveProcess { ProcessName = process, ProcessId = int.Parse(processId) };
                var providers = host.Services.GetServices<IApplicationStatusProvider>().ToList();
                providers.ForEach(provider => output.WriteLine($"{provider.GetType().Name}: {provider.GetApplicationStatus(active, 0)?.ToString() ?? "no status"}"));
                if (providers.Count == 0)
                {
                    output.WriteLine("no status provider");
                }
                return 0;
            default:
                output.WriteLine(Usage);
                return 2;
        }
    }

    private static IEnumerable<IDocumentRetreiver> Retrievers(PluginHost host) =>
        host.Services.GetServices<IDocumentRetreiver>()
            .OrderBy(retriever => retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
}
