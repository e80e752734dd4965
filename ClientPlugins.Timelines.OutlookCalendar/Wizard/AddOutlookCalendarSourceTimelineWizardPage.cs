/*
 * Plugs the Outlook calendar source type into the timeline editor wizard. It keeps the injected
 * services, hands three of them to a new view model each time GetModel is called, and uses the
 * editor view factory to build the view for that model.
 */
using System;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.Timelines;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineWizardPage : Finkit.ManicTime.Client.Views.Timelines.ITimelineSourceTypeWizardPage
    {
        private readonly ITimelineEditorViewFactory timelineEditorViewFactory;
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public AddOutlookCalendarSourceTimelineWizardPage(
            ITimelineEditorViewFactory timelineEditorViewFactory,
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEditorViewFactory = timelineEditorViewFactory;
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public TimelineEditorViewMode Mode { get; set; }

        public Timeline Timeline { get; set; }

        /// <summary>
        /// Matches the source type name that TryAddTimeline sets on new timelines.
        /// </summary>
        public string SourceTypeName => OutlookCalendarPlugin.SourceTypeName;

        /// <summary>
        /// Uses the same translated label as the view model's default name and title.
        /// </summary>
        public string Name => Translation.Current["Outlook calendar"];
        
        /// <summary>
        /// The state argument is ignored, and a fresh view model is built on every call.
        /// </summary>
        public WizardModel<TimelineEditorWizardState> GetModel(TimelineEditorWizardState state)
        {
            return new AddOutlookCalendarSourceTimelineViewModel(timelineFactory, timelineEntityFactory, globalAppSettings);
        }

        public WizardView GetView(WizardModel<TimelineEditorWizardState> model)
        {
            // Only a model of the type GetModel returns is accepted; any other model, or null,
            // throws ArgumentException.
            if (!(model is AddOutlookCalendarSourceTimelineViewModel viewModel))
                throw new ArgumentException();
            return timelineEditorViewFactory.CreateTimelineEditor(viewModel);
        }
    }
}
