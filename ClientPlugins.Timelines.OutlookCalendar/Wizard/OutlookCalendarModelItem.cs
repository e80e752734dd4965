/*
 * Bindable row for the add-timeline wizard, pairing a calendar folder with a checked flag. Each
 * setter returns early when the value is unchanged, otherwise stores it and raises
 * PropertyChanged, so bound views refresh only on real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged
{
    private bool mIsChecked;
    private OutlookCalendarFolder? mOutlookCalendarFolder;

    public bool IsChecked
    {
        get => mIsChecked;
        set
        {
            if (mIsChecked == value)
            {
                return;
            }

            mIsChecked = value;
            OnPropertyChanged();
        }
    }

    public OutlookCalendarFolder? OutlookCalendarFolder
    {
        get => mOutlookCalendarFolder;
        set
        {
            if (mOutlookCalendarFolder == value)
            {
                return;
            }

            mOutlookCalendarFolder = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters pass nothing.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
