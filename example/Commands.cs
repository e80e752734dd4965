using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Example;

/// <summary>The example's commands; each prints one line per item.</summary>
public static class Commands
{
    public const string Usage = "usage: [--data <folder>] [--set name=value ...] plugins | document <process> <window title> [process id] | status <process> <process id>"
        + " | dayview <timeline type> <yyyy-MM-dd> [name=value ...] | search <timeline type> <first day> <last day> [name=value ...]";

    public static int Run(string[] args, TextWriter output)
    {
        var dataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PluginsExample");
        var settings = new Dictionary<string, string>();
        var rest = new List<string>();
        // Options may appear anywhere in the arguments and are removed before the command is
        // matched. A --data with no value after it, or a --set whose next argument has no '=',
        // stays in as a positional argument.
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataRoot = args[++i];
            }
            else if (args[i] == "--set" && i + 1 < args.Length && args[i + 1].Contains('='))
            {
                // Split at the first '=': "a=b=c" sets "a" to "b=c". A repeated name keeps the
                // last value.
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
            // Exit codes: 0 done, 1 command failed, 2 bad usage.
            return 2;
        }
        var host = new PluginHost(dataRoot, settings);
        if (args[0] == "plugins")
        {
            host.Report.ForEach(output.WriteLine);
            foreach (var timelineType in host.Timelines.TimelineTypes.Values)
            {
                output.WriteLine($"timeline type: {timelineType.TypeName} ({timelineType.GetDefaultDisplayName()})");
            }
            foreach (var sourceType in host.SourceTypes.SourceTypes.Values)
            {
                output.WriteLine($"source type: {sourceType.Name} ({sourceType.DisplayName})");
            }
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
        // Outside "plugins", only the parts that failed to load are reported.
        host.Report.Where(line => !line.EndsWith(": loaded")).ToList().ForEach(output.WriteLine);
        switch (args)
        {
            // The window title must be one argument, so quote it when it has spaces. A fourth
            // argument is the process id and must be a number, since int.Parse throws outside the
            // try below; any further arguments are ignored.
            case ["document", var process, var title, ..]:
                var application = new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = args.Length > 3 ? int.Parse(args[3]) : null };
                // Retrievers are tried in call order. The first document found ends the command,
                // and a retriever that throws is reported before the next one is tried.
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
            // Matches exactly three arguments; the process id must be a number.
            case ["status", var process, var processId]:
                var active = new ActiveProcess { ProcessName = process, ProcessId = int.Parse(processId) };
                var providers = host.Services.GetServices<IApplicationStatusProvider>().ToList();
                providers.ForEach(provider => output.WriteLine($"{provider.GetType().Name}: {provider.GetApplicationStatus(active, 0)?.ToString() ?? "no status"}"));
                if (providers.Count == 0)
                {
                    output.WriteLine("no status provider");
                }
                return 0;
            case ["dayview", var timelineType, var day, ..]:
                // Arguments after the day are name=value properties of the timeline.
                var timeline = CreateTimeline(host, timelineType, args[3..]);
                var shift = host.Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDayStartShift();
                var dayNumber = ParseDay(day);
                var loaded = new TaskCompletionSource<(DayViewLoadResult Result, Exception Error)>();
                // The loaded range runs from the start of the day to the start of the next one,
                // both moved by the day start shift. An unknown timeline type throws
                // KeyNotFoundException here. TrySetResult ignores any callback after the first.
                host.SourceTypes.DayViewLoaders[timelineType].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
                    dayNumber.AsStartDateTime(shift), (dayNumber + 1).AsStartDateTime(shift),
                    (results, error) => loaded.TrySetResult((results?.GetValueOrDefault(timeline), error)));
                // If the loader never calls back, this throws after two minutes; Result wraps the
                // TimeoutException in an AggregateException.
                var (result, loadError) = loaded.Task.WaitAsync(TimeSpan.FromMinutes(2)).Result;
                if (loadError != null)
                {
                    output.WriteLine($"error: {PluginHost.Describe(loadError)}");
                    return 1;
                }
                result.Activities.ToList().ForEach(activity => output.WriteLine(Describe(activity)));
                return 0;
            // The enumeration is inside the try, so an error raised mid-way is also caught; the
            // lines printed before it stay printed.
            case ["search", var timelineType, var firstDay, var lastDay, ..]:
                try
                {
                    foreach (var activity in host.SourceTypes.ActivityFetchers[timelineType].Enumerate(
                        CreateTimeline(host, timelineType, args[4..]), ParseDay(firstDay), ParseDay(lastDay), "", false))
                    {
                        output.WriteLine(Describe(activity));
                    }
                    return 0;
                }
                catch (Exception exception)
                {
                    output.WriteLine($"error: {PluginHost.Describe(exception)}");
                    return 1;
                }
            default:
                output.WriteLine(Usage);
                return 2;
        }
    }

    /// <summary>
    /// A retriever without the attribute sorts as order 0. OrderBy is stable, so equal orders keep
    /// the container's order.
    /// </summary>
    private static IEnumerable<IDocumentRetreiver> Retrievers(PluginHost host) =>
        host.Services.GetServices<IDocumentRetreiver>()
            .OrderBy(retriever => retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

    /// <summary>
    /// The format is exact, so a month or day without its leading zero fails. DayNumber counts days
    /// from the start of year 1.
    /// </summary>
    private static int ParseDay(string day) => DateOnly.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture).DayNumber;

    /// <summary>
    /// A timeline made through the factory its part registered, with the given properties: a typed
    /// property of the timeline takes the value read as JSON for its type (text for a string), any
    /// other name goes into the property bag as text.
    /// </summary>
    private static Timeline CreateTimeline(PluginHost host, string timelineType, string[] properties)
    {
        var timeline = host.Timelines.Create(timelineType, null);
        foreach (var property in properties.Select(p => p.Split('=', 2)))
        {
            // Each property must contain '='. Names are matched case-sensitively, and a property
            // with no setter also goes to the bag.
            var typed = timeline.GetType().GetProperty(property[0]);
            if (typed?.SetMethod == null)
            {
                timeline.Properties[property[0]] = property[1];
            }
            else
            {
                // E.g. "UpdateInterval=\"00:05:00\"" is read as JSON for a TimeSpan property,
                // while a string property takes the text as it is, without quotes.
                typed.SetValue(timeline, typed.PropertyType == typeof(string) ? property[1] : JsonSerializer.Deserialize(property[1], typed.PropertyType));
            }
        }
        return timeline;
    }

    private static string Describe(Activity activity) =>
        $"{activity.StartTime:yyyy-MM-dd HH:mm zzz} - {activity.EndTime:yyyy-MM-dd HH:mm zzz} | {activity.Group?.DisplayName} #{activity.Group?.Color:X6} | {activity.DisplayName}"
        + (activity.IsActive ? "" : " (inactive)");
}
