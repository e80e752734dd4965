using System.Windows;
using System.Windows.Controls;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : WizardView
    {
        public AddOutlookCalendarSourceTimelineView(AddOutlookCalendarSourceTimelineViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            NextPageAvailable = false;
        }
        
        private void SelectedOutlookCalendar_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.DataContext is OutlookCalendarModelItem item)
            {
                item.IsChecked = true;
            }
        }
    }
}
