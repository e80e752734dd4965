namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Translation keys of the timeline type's name and description.
    /// </summary>
    public static class ExchangeCalenderHelpTexts
    {
        public const string TimelineTypeNameTranslationKey = ExchangeCalendarPlugin.ExchangeCalendarNameKey;
        public const string TimelineTypeDescriptionTranslationKey = "Shows the events of an Exchange or Office 365 calendar.";
    }
}

namespace ManicTime.Application
{
    public static class ExchangeCalendarPluginResources
    {
        /// <summary>Translation key of the source's name.</summary>
        public const string ExchangeCalenderSource = "Exchange calendar";
    }

    public static class ApplicationResources
    {
        /// <summary>The 32-pixel icon, beside the part's assembly.</summary>
        public static string exch_32 => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ApplicationResources).Assembly.Location), "Resources", "exch_32.png");
    }
}
