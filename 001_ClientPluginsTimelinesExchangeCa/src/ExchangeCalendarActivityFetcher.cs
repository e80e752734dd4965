using System.Collections.Generic;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher: IActivityFetcher
    {
        readonly ITimelineEntityFactory timelineEntityFactory;
        readonly Office365Credentials credentials;
        readonly IPE iIpe;
        readonly GlobalAppSettings globalAppSettings;

        readonly Office365CalendarService office365CalenderService;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.globalAppSettings = globalAppSettings;
            this.iIpe = iIpe;
            this.office365CalenderService = office365CalenderService;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAll)
        {
            
            // The service is queried with the same Unix-timestamp range the caller passes; query
            // and matchAll are not applied, so every event in the range is returned.
            foreach (var calendarEvent in office365CalenderService.LoadActivitiesFromOffice365(credentials, startDate, endDate))
            {
                var activity = timelineEntityFactory.Create<Activity>(timeline);
                // Value is read without a check, so an event without a start or end offset throws
                // here and ends the enumeration.
                activity.StartTime = calendarEvent.StartTimeOffset.Value;
                activity.EndTime =  calendarEvent.EndTimeOffset.Value;
                activity.Group = timelineEntityFactory.Create<Group>(timeline);
                activity.Group.Name = calendarEvent.Organizer.EmailAddress.Name;
                activity.Group.Details = calendarEvent.Organizer.EmailAddress.Address;
                // Every group gets the first colour of the wizard palette, so all organizers share
                // one colour.
                activity.Group.Color = ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel.colorByName[0];
                // Description is "[organizer name] subject", e.g. "[Ann Lee] Weekly sync".
                activity.Description = "[" + calendarEvent.Organizer.EmailAddress.Name+"] " + calendarEvent.Subject;
                yield return activity;
            }
        }

    }
}
