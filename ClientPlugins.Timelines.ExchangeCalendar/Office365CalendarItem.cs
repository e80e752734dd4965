using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>
/// Mirrors one event of the calendar service's reply; the lowercase names are the reply's own.
/// Its times are UTC date-times without an offset.
/// </summary>
public class Office365CalendarItem
{
    public string id { get; set; }
    public string subject { get; set; }
    public Office365DateTime start { get; set; }
    public Office365DateTime end { get; set; }
    public bool isAllDay { get; set; }
    public Office365Location location { get; set; }
    public List<string> categories { get; set; }
}

public class Office365DateTime
{
    public DateTime dateTime { get; set; }
}

public class Office365Location
{
    public string displayName { get; set; }
}
