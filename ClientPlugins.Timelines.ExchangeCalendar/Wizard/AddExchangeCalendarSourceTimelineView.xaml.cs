/*
 * View code-behind; its constructor only calls InitializeComponent, which loads the view's XAML
 * markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
    public AddExchangeCalendarSourceTimelineView()
    {
        InitializeComponent();
    }
}
