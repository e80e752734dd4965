using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public partial class AddOutlookCalendarSourceTimelineView : ViewControl
{
    /// <summary>
    /// Loads the XAML markup; the view has no other setup.
    /// </summary>
    public AddOutlookCalendarSourceTimelineView()
    {
        InitializeComponent();
    }
}
