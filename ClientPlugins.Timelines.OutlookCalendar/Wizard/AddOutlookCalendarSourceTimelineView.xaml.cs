/*
 * A wizard page for choosing Outlook calendars. The view model becomes the data context and Next
 * starts unavailable. Each checkbox click copies its state onto the calendar item bound to it.
 */
using System.Windows;
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public partial class AddOutlookCalendarSourceTimelineView : WizardView
{
    /// <summary>
    /// Loads the XAML markup; the view has no other setup.
    /// </summary>
    public AddOutlookCalendarSourceTimelineView()
    {
        InitializeComponent();
    }

    public AddOutlookCalendarSourceTimelineView(AddOutlookCalendarSourceTimelineViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        NextPageAvailable = false;
    }
    
    private void SelectedOutlookCalendar_Click(object sender, RoutedEventArgs e)
    {
        // An indeterminate (null) checkbox state counts as unchecked, because only true sets
        // IsChecked.
        if (sender is CheckBox checkBox && checkBox.DataContext is OutlookCalendarModelItem item)
        {
            item.IsChecked = checkBox.IsChecked == true;
        }
    }
}
