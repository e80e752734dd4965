// Stand-in for the host program's helpers.
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action work) => ThreadPool.QueueUserWorkItem(_ => work());
    }

    public static class ColorHelper
    {
        /// <summary>The host's colour: RGB in one int.</summary>
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;
    }

    public static class ColorTextExtensions
    {
        /// <summary>"#rrggbb" as the host's RGB colour.</summary>
        public static int ToRgb(this string color) => Convert.ToInt32(color.TrimStart('#'), 16) & 0xFFFFFF;

        /// <summary>"#rrggbb" as an opaque ARGB int.</summary>
        public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour computed from the text: the same text, the same colour.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = 2166136261;
            foreach (var c in text ?? "")
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)(hash & 0xFFFFFF);
        }
    }

    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) => items.Each(action);
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginTooltipDescription(this string displayName, string description) => Describe(displayName, description);

        public static string GetPluginDetailsDescription(this string displayName, string description) => Describe(displayName, description);

        private static string Describe(string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public static class Clock
    {
        public static Func<DateTime> Now { get; set; } = () => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class WebTopics
    {
        public const string HelpAddOutlookTimeline = "add-outlook-timeline";
        public const string HelpAddGoogleTimeline = "add-google-timeline";
        public const string HelpAddExchangeTimeline = "add-exchange-timeline";
    }

    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>Holds no texts: each key is its own text.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>Texts the host shows; each is its own translation key.</summary>
    public static class NewStringsV15
    {
        public static class Exceptions
        {
            public static class Generic
            {
                public static string AtLeastOneCalendarMustBeChecked => Translation.Current["At least one calendar must be checked."];
            }
        }
    }

    /// <summary>Holds no texts: each key is its own text.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}
