/*
 * Backs the single wizard page that creates or edits an Outlook calendar timeline. OnViewLoaded
 * lists the calendar folders returned by OutlookCalendarImporter as checkable items. When
 * State.EditedTimeline is set, it also restores that timeline's checked calendars, title, update
 * interval and category setting. On moving on, CanMoveToNextPage runs ValidateAndAddTimeline on
 * the UI dispatcher, which repairs the interval text and calls TryAddTimeline to fill a new or the
 * edited timeline and add or update it in State. Failures are reported through Error and
 * ConnectionStatusVisible rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// Used only when no timeline is being edited, to create a new one.
        /// </summary>
        private readonly ITimelineFactory timelineFactory;
        /// <summary>
        /// Supplies group and activity factories bound to the new timeline for its initial event
        /// import.
        /// </summary>
        private readonly ITimelineEntityFactory timelineEntityFactory;

        /// <summary>
        /// Read only for its day start shift, which is passed to the initial import.
        /// </summary>
        private readonly GlobalAppSettings globalAppSettings;

        /// <summary>
        /// Seconds as text, bound to the view and parsed only when the timeline is saved.
        /// </summary>
        private string updateInterval;
        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value)
                    return;
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private List<OutlookCalendarModelItem> outlookCalendars = null;
        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value)
                    return;
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        private bool connectionStatusVisible = false;
        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        /// <summary>
        /// Holds the last exception from TryAddTimeline; a later successful attempt does not clear
        /// it.
        /// </summary>
        private Exception error = null;
        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                    return;
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// False while the list is null. It raises no change notification of its own, so it is
        /// refreshed by the empty-name notification at the end of OnViewLoaded.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars != null ? OutlookCalendars.Count > 1 : false;

        private bool useCategories = false;
        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value)
                    return;
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            Name = Translation.Current["Outlook calendar"];
            Title = Translation.Current["Outlook calendar"];
            // Defaults for a new timeline; OnViewLoaded overwrites them when editing.
            UpdateInterval = "300";
            HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var allCalendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
            
            OutlookCalendars = allCalendarFolders.Select(item => new OutlookCalendarModelItem
            {
                OutlookCalendarFolder = item
            }).ToList();

            // A lone calendar is pre-checked so the user can proceed without selecting it.
            if (OutlookCalendars.Count() == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // Checks each listed folder whose Id matches a calendar stored on the edited
                // timeline; stored calendars whose folder is no longer listed simply do not
                // appear.
                OutlookCalendars.Where(c => (State.EditedTimeline as OutlookCalendarTimeline).OutlookCalendars.Any(o => o.OutlookCalendarId == c.OutlookCalendarFolder.Id)).Each(c => c.IsChecked = true);

                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["Outlook calendar"] : State.EditedTimeline.DisplayName;
                // A 300 second interval becomes "300"; a fractional value such as 90.5 would fail
                // the int check in ValidateAndAddTimeline and be reset to 300.
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = (State.EditedTimeline as OutlookCalendarTimeline).UseCategories;
            }
            

            // An empty property name is the usual signal that all properties changed, so bindings
            // such as MultipleCalendars re-read their values.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Keeps the color already saved for a calendar when editing, so saving again does not
        /// reset it; new calendars get the fixed default RGB 50, 83, 157. A duplicate id on the
        /// edited timeline makes SingleOrDefault throw, which TryAddTimeline catches into Error.
        /// </summary>
        private int GetColor(string calendarId)
        {
            if (State.EditedTimeline != null)
            {
                var existingCalendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(o => o.OutlookCalendarId == calendarId);
                if (existingCalendar != null)
                {
                    return existingCalendar.Color;
                }
            }

            return ColorHelper.RgbValuesToColor(50, 83, 157);
        }

        /// <summary>
        /// Validation touches bound properties, so it is marshalled onto the WPF dispatcher; the
        /// pool thread blocks in Invoke until it returns.
        /// </summary>
        public override Task<bool> CanMoveToNextPage()
        {
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() => ValidateAndAddTimeline()));
        }

        private bool ValidateAndAddTimeline()
        {
            // Empty or non-integer text such as "abc" is replaced with "300", so the int.Parse in
            // TryAddTimeline does not fail on it.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                UpdateInterval = "300";

            if (TryAddTimeline())
                return true;

            // Shown both after an exception and after an empty selection; only the exception case
            // sets Error.
            ConnectionStatusVisible = true;
            return false;
        }
        
        private bool TryAddTimeline()
        {
            try
            {
                // ToList runs GetColor inside the try, so any exception it raises is caught below.
                var outlookCalendars = OutlookCalendars.Where(item => item.IsChecked).Select(item =>
                   new OutlookCalendar
                   {
                       Name = item.OutlookCalendarFolder.Name,
                       OutlookCalendarId = item.OutlookCalendarFolder.Id,
                       Color = GetColor(item.OutlookCalendarFolder.Id)
                   }).ToList();

                // With no checked calendar there is nothing to import; returns false without
                // setting Error.
                if (outlookCalendars.Count() == 0)
                {
                    return false;
                }

                // When editing, the existing timeline object is changed in place rather than
                // replaced.
                var newTimeline = State.EditedTimeline == null
                    ? (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.SourceTypeName)
                    : (OutlookCalendarTimeline)State.EditedTimeline;
                if (State.EditedTimeline == null)
                    newTimeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
                newTimeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["Outlook calendar"] : Title;
                newTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 300 : int.Parse(UpdateInterval));

                newTimeline.SourceAddress = "";
                newTimeline.UseCategories = UseCategories;
                newTimeline.OutlookCalendars = outlookCalendars;

                // Only a new timeline gets an initial import, with today's date as both start and
                // end and the current day start shift; if the import throws, the timeline is not
                // added.
                if (State.EditedTimeline == null)
                {
                    OutlookCalendarImporter.GetEvents(outlookCalendars, UseCategories,
                        () => timelineEntityFactory.Create<Group>(newTimeline),
                        () => timelineEntityFactory.Create<Activity>(newTimeline),
                        Clock.Now.Invoke().Date, Clock.Now.Invoke().Date,
                        globalAppSettings.GetSnapshot().GetDayStartShift());

                    State.AddTimeline(newTimeline);
                }
                else
                {
                    State.UpdateTimeline(newTimeline);
                }

            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is the only page, so CanMoveToNextPage acts as the commit step.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
