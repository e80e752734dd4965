using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
/// Bindable wizard row: one calendar of the account and whether it is shown.
/// </summary>
public class GoogleCalendarListItem : INotifyPropertyChanged
{
    private bool isChecked;

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            // No event when the value is unchanged, so a binding that writes back the same value
            // raises none.
            if (isChecked == value)
            {
                return;
            }

            isChecked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// These raise no change event, so set them before the item is bound.
    /// </summary>
    public string Summary { get; set; }
    public string Id { get; set; }
    public string Description { get; set; }
    public SolidColorBrush BackgroundColor { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
