using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader: IDayViewLoader
    {
        readonly ITimelineEntityFactory timelineEntityFactory;
        readonly Office365Credentials credentials;
        readonly Office365CalendarService office365CalenderService;
        readonly IPE iIpe;
        readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // Runs on a worker thread; onLoadComplete is called from that thread, not the
            // caller's.
            ThreadHelper.QueueUserWorkItem(() => {
                
                try
                {
                    Dictionary<Timeline, DayViewLoadResult> results = new Dictionary<Timeline, DayViewLoadResult>();

                    // Every requested timeline starts with a null slot so the fill-in loop below
                    // can find the ones still without a result.
                    timelinesWithTimestamps.Keys.ForEach(timeline => results.Add(timeline, null));

                    var activities = new List<Activity>();
                    // Only the first requested timeline is imported; FirstOrDefault is null when
                    // no timelines were passed.
                    var firstTimeline = (ExchangeCalendarTimeline)results.Keys.FirstOrDefault();
                    // The token the timeline stores is handed to the shared credentials, so a valid
                    // token is used without a new sign-in.
                    if (firstTimeline?.AccessToken != null)
                        credentials.SetGlobalCredentialsFromTimelineOptions(firstTimeline);
                    activities.AddRange(ExchangeCalendarImporter.GetEvents(firstTimeline,
                        () => timelineEntityFactory.Create<Group>(firstTimeline),
                        () => timelineEntityFactory.Create<Activity>(firstTimeline),
                        fromLocalTime, toLocalTime, office365CalenderService, iIpe.Decrypt,
                        globalAppSettings.GetSnapshot().GetDayStartShift()));
                    // The loaded activities go only to the first timeline; the others receive the
                    // empty result below.
                    if (activities.Count > 0)
                        results[results.Keys.FirstOrDefault()] = new DayViewLoadResult(activities.ToArray(), new Folder[0]);

                    //always return at least empty result since otherwise this timeline will be always refreshed
                    timelinesWithTimestamps.Keys.ForEach(timeline =>
                    {
                        // Slots still null at this point are the timelines that got no activities.
                        if (results[timeline] == null)
                            results[timeline] = new DayViewLoadResult(new Activity[0], new Folder[0]);
                    });

                    // Exactly one of results and the exception is non-null in each callback.
                    onLoadComplete(results, null);
                }
                catch (Exception ex)
                {
                    // Any failure of the import is reported through the callback instead of
                    // escaping the worker thread.
                    onLoadComplete(null, ex);
                }
            });
        }
    }
}
