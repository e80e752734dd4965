/*
 * Plain record of one calendar: display name, integer color and Outlook calendar identifier.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar
{
    public string Name
    {
        get;
        set;
    }
    public int Color
    {
        get;
        set;
    }
    public string OutlookCalendarId
    {
        get;
        set;
    }
}
