/*
 * Drives a wizard page that creates or edits a Google Calendar timeline. For a new timeline,
 * AuthorizeCommand signs in under a per-instance key and then loads the calendar list. When
 * editing, OnViewLoaded loads the list with the timeline's stored key, ticks its saved calendars
 * and disables sign-in. CanMoveToNextPage runs CouldNextPage on the UI dispatcher, which writes
 * the ticked calendar ids into a new or the edited timeline and adds or updates it in State.
 * Error, userCredential and CalendarList are shared between these steps, and
 * cancellationTokenSource is set only while sign-in runs, which is what OnCancel depends on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;
        /// <summary>
        /// The same key is passed to sign-in and to the calendar list fetch, and it becomes the
        /// TimelineKey of a new timeline. Later edits fetch their list with that key.
        /// </summary>
        private readonly string timelineTempKey = Guid.NewGuid().ToString();

        private DelegateCommand authorizeCommand;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private UserCredential userCredential;
        /// <summary>
        /// Non-null only while OnAuthorize awaits sign-in, so OnCancel acts only during that
        /// window.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful is computed, so it gets its own notification whenever one
                // of its inputs changes.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;

                error = value;
                // Every new non-equal value is shown to the user at once. For that reason
                // OnAuthorize clears the field directly rather than through this setter.
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// Needs either an edited timeline or a credential, and no error. For example, a new
        /// timeline with a credential whose list fetch failed has Error set, so this is false.
        /// </summary>
        public bool ConnectionSuccessful => State.EditedTimeline != null || userCredential != null
            ? Error == null
            : false;

        public AddGoogleCalendarTimelineViewModel(
            ITimelineFactory timelineFactory,
            GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current["Google Calendar"];
            Title = Translation.Current["Google Calendar"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// This is async void, so failures of the fetch must be caught here, or they would escape
        /// the awaiting code.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isEditing = State.EditedTimeline != null;

            if (isEditing)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current["Google Calendar"]
                    : State.EditedTimeline.DisplayName;

                // Editing skips sign-in, so the list is fetched here with the stored key and its
                // saved calendars pre-ticked; a failed fetch is shown through Error.
                try
                {
                    await FetchCalendarList();
                }
                catch (Exception error)
                {
                    Error = error;
                }
            }

            // Editing keeps the stored credential, so signing in again is disabled.
            AuthorizeCommand.CanExecute = !isEditing;
        }

        /// <summary>
        /// The list fetch after the try/finally runs in every case, including after cancellation or
        /// a failed sign-in. Its own failure is reported through Error.
        /// </summary>
        private async void OnAuthorize()
        {
            // A new attempt starts without the error of an earlier one.
            this.error = null;
            try
            {
                IsRefreshing = true;

                cancellationTokenSource = new CancellationTokenSource();
                ShowCancelButton = true;

                await TryToAuthorize(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Do not show cancellation for user
            }
            catch (Exception error)
            {
                // Dropping the credential makes ConnectionSuccessful false and makes CouldNextPage
                // refuse a new timeline.
                userCredential = null;
                Error = error;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared, so that a Cancel pressed after sign-in ends no longer cancels or closes
                // here.
                cancellationTokenSource = null;
            }

            try
            {
                await FetchCalendarList();
            }
            catch (Exception error)
            {
                Error = error;
            }

            // userCredential changes without a notification, so the computed property is refreshed
            // explicitly.
            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }
            
        public override async Task<bool> CanMoveToNextPage()
        {
            // The check runs on a pool task but is marshalled back to the UI thread, because
            // CouldNextPage raises property changes, may show an error and modifies State.
            return await Task.Factory.StartNew(() => CouldNextPageOnDispatcher());
        }

        private async Task<bool> TryToAuthorize(CancellationToken token)
        {
            userCredential = await googleCalendarService.GetCredentialsAsync(
                timelineTempKey,
                token);

            return userCredential != null;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This page is the only and last page, so there is no next page to return.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        protected override void OnCancel()
        {
            // Outside sign-in there is nothing to cancel, and this override then does nothing.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool CouldNextPage()
        {
            // Hidden first so that a failure below shows the status again with the new error.
            ConnectionStatusVisible = false;
            var isEditMode = State.EditedTimeline != null;

            // A new timeline cannot be built without a successful sign-in.
            if (!isEditMode && userCredential == null)
                return false;

            var timeline = isEditMode
                ? (GoogleCalendarTimeline) State.EditedTimeline
                : (GoogleCalendarTimeline) timelineFactory.Create(
                    GoogleCalendarPlugin.TimelineTypeName,
                    string.Empty);

            if (!isEditMode)
            {
                // Only a new timeline gets the temp key and source settings. An edited one keeps
                // its own.
                timeline.TimelineKey = timelineTempKey;
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
                timeline.SourceAddress = string.Empty;
            }

            timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Google Calendar"];
            // Both new and edited timelines are reset to a one-minute update interval.
            timeline.UpdateInterval = TimeSpan.FromMinutes(1);

            // A calendar list that could not be fetched has no ticked calendar; with none the
            // timeline is neither added nor updated.
            var items = (CalendarList ?? new GoogleCalendarListItem[0]).Where(item => item.IsChecked).ToArray();

            // For example, a list of three calendars with none ticked sets the error, shows the
            // status and keeps the wizard on this page.
            if (!items.Any())
            {
                Error = new ArgumentException(NewStringsV15.Exceptions.Generic.AtLeastOneCalendarMustBeChecked);
                ConnectionStatusVisible = true;
                return false;
            }

            timeline.CalendarsToShow = items.Select(item => item.Id).ToArray();

            // Adds or updates depending on the mode, never both.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }

        /// <summary>
        /// Both paths end with the list visible. A thrown fetch leaves CalendarList and its
        /// visibility as they were.
        /// </summary>
        private async Task FetchCalendarList()
        {
            if (State.EditedTimeline == null)
            {
                // A new timeline fetches with the key used at sign-in, and nothing is pre-ticked.
                CalendarList = await googleCalendarService.GetCalendarList(timelineTempKey);
                CalendarListVisible = true;
                return;
            }

            var timeline = (GoogleCalendarTimeline) State.EditedTimeline;

            CalendarList = await googleCalendarService.GetCalendarList(timeline.TimelineKey);

            // With saved ids a and c and a fetched list of a, b and c, only a and c are ticked. If
            // no ids were saved, the items are left as returned.
            if (timeline.CalendarsToShow != null)
                CalendarList.Each(item =>
                {
                    if (timeline.CalendarsToShow.Contains(item.Id))
                        item.IsChecked = true;
                });

            CalendarListVisible = true;
        }

        private bool CouldNextPageOnDispatcher()
        {
            // Invoke blocks the pool thread until the UI thread has run the check, and then
            // returns its result.
            return Application.Current.Dispatcher.Invoke(() => CouldNextPage());
        }

    }
}
