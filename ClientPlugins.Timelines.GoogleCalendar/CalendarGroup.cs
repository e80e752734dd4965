/*
 * Holds one calendar's id, title, color and the events fetched for it.
 */
namespace ClientPlugins.Timelines.GoogleCalendar;

public class CalendarGroup
{
    public string Id { get; set; }
    public string Title { get; set; }
    public int Color { get; set; }
    public CalendarEvent[] CalendarEvents { get; set; }
}
