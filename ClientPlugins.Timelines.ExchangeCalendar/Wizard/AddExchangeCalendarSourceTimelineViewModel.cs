/*
 * Drives the final wizard page that adds or edits an Exchange calendar timeline, holding the
 * title, the update interval in seconds as text and the connection status for the view. When an
 * existing timeline is edited, OnViewLoaded fills the fields from it, copies its stored
 * credentials into the shared Office 365 credentials and runs the connection test at once. For a
 * new timeline, the user starts the test through TestConnectionCommand. The test refreshes the
 * token and requests today's calendar items, then records either success or the error. Moving on
 * checks the interval on the UI thread and calls AddOrUpdateTimeline when HasValidToken returns
 * true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using static Finkit.ManicTime.Common.WebTopics;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
        : WizardModel<TimelineEditorWizardState>
    {
        readonly ITimelineFactory timelineFactory;
        readonly ITimelineEntityFactory timelineEntityFactory;
        readonly Office365Authentication office365Authentication;
        readonly Office365Credentials office365Credentials;
        readonly Office365CalendarService office365CalenderService;
        readonly IPE iIpe;
        readonly GlobalAppSettings globalAppSettings;

        /// <summary>
        /// False for a new timeline and set to true by OnViewLoaded when editing. TestConnection
        /// passes its negation to the token refresh.
        /// </summary>
        private bool wizardState;

        public DelegateCommand TestConnectionCommand { get; set; }

        /// <summary>
        /// Like the other bound properties, the setter returns early on an equal value, so the view
        /// is notified only on real changes.
        /// </summary>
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

        private string updateInterval;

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

        private string title;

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

        private bool connectionStatusVisible;

        public bool IsAuthSuccess
        {
            get => isAuthSuccess;
            set
            {
                if (isAuthSuccess == value)
                    return;
                isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        private bool isAuthSuccess;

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

        private Exception error;

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
                                                          ITimelineEntityFactory timelineEntityFactory,
                                                          Office365Credentials credentials,
                                                          Office365Authentication authentication,
                                                          Office365CalendarService office365CalenderService,
                                                          IPE iIpe,
                                                          GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            office365Credentials = credentials;
            office365Authentication = authentication;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;

            Name = Translation.Current["AddExchangeCalendarSource_AddTimelineSettingsDescription"];
            Title = Translation.Current["AddExchangeCalendarSource_AddTimelineSettingsDescription"];
            // Default interval in seconds. CanMoveToNextPageMethod replaces an empty or
            // non-integer entry with "15".
            UpdateInterval = "60";
            HelpTopic = HelpAddExchangeTimeline;

            IsAuthSuccess = false;
            TestConnectionCommand = new DelegateCommand(TestConnection) {CanExecute = true};
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current["AddExchangeCalendarSource_AddTimelineSettingsDescription"]
                    : State.EditedTimeline.DisplayName;

                // TotalSeconds is a double, so 90 seconds becomes "90" but 90.5 seconds becomes
                // "90.5". int.TryParse rejects "90.5", and the next-page check then sets it to
                // "15".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

                // The cast requires the edited timeline to be an ExchangeCalendarTimeline; any
                // other type throws InvalidCastException here.
                var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

                // The timeline's stored credentials are copied before the test so that the token
                // refresh uses them. Without an AccessToken, the shared credentials stay as they
                // are.
                if (timeline.AccessToken != null)
                {
                    office365Credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
                }


                // Must be set before TestConnection, which reads it and so passes false to the
                // refresh for an edited timeline.
                wizardState = true;

                TestConnection();
            }
        }

        /// <summary>
        /// Errors are caught inside this async void method, so they reach Error and the log instead
        /// of escaping the command.
        /// </summary>
        private async void TestConnection()
        {
            // Clearing first hides the result of any earlier attempt while the new one runs.
            Error = null;
            ConnectionStatusVisible = false;

            try
            {
                await office365Authentication.RefreshTokenSilentlyAsync(!wizardState).ConfigureAwait(false);

                // Start and end are both today's date. The returned items are discarded, because
                // the call only has to finish without throwing to count as success.
                await office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);

                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
                IsAuthSuccess = false;
                // The status area is shown only on failure; success just sets IsAuthSuccess.
                ConnectionStatusVisible = true;
            }
        }


        public override Task<bool> CanMoveToNextPage()
        {
            // The check starts on a pool thread but hands off at once to the UI dispatcher,
            // because it reads and writes properties bound to the view.
            return Task.Run(CanMoveToNextPageMethodRun);
        }

        private int GetColor()
        {
            // New timelines get the fixed color RGB(132, 40, 100), while edited ones keep their
            // own color.
            return State.EditedTimeline != null
                ? ((ExchangeCalendarTimeline)State.EditedTimeline).Color
                : Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(132, 40, 100);
        }

        /// <summary>
        /// There is no next page, so this page ends the wizard and CanMoveToNextPage serves as its
        /// finish step.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;

        private bool CanMoveToNextPageMethodRun() =>
            Application.Current.Dispatcher.Invoke(CanMoveToNextPageMethod);


        private bool CanMoveToNextPageMethod()
        {
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = "15";
            }

            // When HasValidToken returns false, AddOrUpdateTimeline is not called and the status
            // area is shown so the user can retest.
            if (HasValidToken())
            {
                AddOrUpdateTimeline();
                return true;
            }
            else
            {
                ConnectionStatusVisible = true;

                return false;
            }
        }
    }
}
