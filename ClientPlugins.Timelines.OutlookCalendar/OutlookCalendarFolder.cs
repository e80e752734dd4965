namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Plain data holder for a calendar folder's display name and identifier.
    /// </summary>
    public class OutlookCalendarFolder
    {
        // ReSharper disable MemberCanBePrivate.Global
        public string Name { get; set; }
        public string Id { get; set; }
        // ReSharper restore MemberCanBePrivate.Global
    }
}
