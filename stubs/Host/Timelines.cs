// Stand-in for the host program: timelines, their entities and the types the calendar parts
// register, with plain in-memory registries and factories.
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.Timelines;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            SourceTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public Dictionary<string, object> Properties { get; } = new();
        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public string TimelineKey { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public object Timestamp { get; set; }

        private string displayName;
        public string DisplayName
        {
            get => displayName ?? getDefaultDisplayName(this);
            set => displayName = value;
        }

        public T GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value) && value is T typed ? typed : default;
    }

    public class TimelineType
    {
        private readonly Func<string> getDefaultDisplayName;

        public TimelineType(string spec, string typeName, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }

        public string GetDefaultDisplayName() => getDefaultDisplayName();
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> createTimeline) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity) where T : class;
    }

    /// <summary>The timeline-type registry and both factories: what the parts register is what they create.</summary>
    public class TimelineEntityFactory : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new();
        private readonly List<(string TimelineTypeName, Func<object> Create)> entityFactories = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> createTimeline) where T : Timeline =>
            timelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity) where T : class =>
            entityFactories.Add((timelineTypeName, createEntity));

        public Timeline Create(string timelineTypeName, string sourceTypeName)
        {
            if (!timelineFactories.TryGetValue(timelineTypeName, out var create))
            {
                throw new KeyNotFoundException($"No timeline type {timelineTypeName} is registered.");
            }
            var timeline = create();
            if (!string.IsNullOrEmpty(sourceTypeName))
            {
                timeline.SourceTypeName = sourceTypeName;
            }
            return timeline;
        }

        /// <summary>The entity the timeline's part registered for T, else a plain T.</summary>
        public T Create<T>(Timeline timeline) where T : new()
        {
            foreach (var (timelineTypeName, create) in entityFactories)
            {
                if (timelineTypeName == timeline?.TypeName && create() is T entity)
                {
                    return entity;
                }
            }
            return new T();
        }
    }
}

namespace Finkit.ManicTime.Plugins
{
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, object> AddTimelinePages { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader) => DayViewLoaders[timelineTypeName] = loader;

        public void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher) => ActivityFetchers[timelineTypeName] = fetcher;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterAddTimelinePage(ITimelineSourceTypeWizardPage page) =>
            AddTimelinePages[page.SourceTypeName] = page;

        public void RegisterAddTimelineViewModelFactory<T>(string timelineTypeName, Func<T> createViewModel) where T : class =>
            AddTimelineViewModelFactories[timelineTypeName] = createViewModel;
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : new();
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher);
        void RegisterSourceType(SourceType sourceType);
        void RegisterAddTimelinePage(ITimelineSourceTypeWizardPage page);
        void RegisterAddTimelineViewModelFactory<T>(string timelineTypeName, Func<T> createViewModel) where T : class;
    }

    public class SourceType
    {
        private readonly Func<string> getDisplayName;

        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            this.getDisplayName = getDisplayName;
            Order = order;
        }

        public string Name { get; }
        public int Order { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }
        public string DisplayName => getDisplayName();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        /// <summary>RGB, as ColorHelper.RgbValuesToColor makes it.</summary>
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp = null)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string sourceTypeName);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAll);
    }
}
