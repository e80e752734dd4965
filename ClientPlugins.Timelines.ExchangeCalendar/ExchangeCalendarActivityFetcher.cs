using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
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
            var typedTimeline = (ExchangeCalendarTimeline)timeline;
            // The token the timeline stores is handed to the shared credentials, as the day view
            // loader does, so a valid token is used without a new sign-in.
            if (typedTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(typedTimeline);

            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            // Walks from endDate down to startDate inclusive, one shifted day at a time; query and
            // matchAll are not applied, so every event of each day is returned.
            for (var date = endDate; date >= startDate; date--)
            {
                var activities = ExchangeCalendarImporter.GetEvents(typedTimeline,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    date.AsStartDateTime(dayStartShift),
                    (date + 1).AsStartDateTime(dayStartShift),
                    office365CalenderService, iIpe.Decrypt, dayStartShift);

                // Latest-ending first within a day; with the backward walk, across the whole range.
                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }

    }
}
