using System;
using System.Windows;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.Timelines;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineWizardPage : Oblatix.ManicTime.Client.Views.Timelines.ITimelineSourceTypeWizardPage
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

        public string SourceTypeName => "Outlook calendar";

        public string Name => Translation.Current["Outlook calendar"];
        
        public WizardModel<TimelineEditorWizardState> GetModel(TimelineEditorWizardState state)
        {
            return new AddOutlookCalendarSourceTimelineViewModel(timelineFactory, timelineEntityFactory, globalAppSettings);
        }

        public WizardView GetView(WizardModel<TimelineEditorWizardState> model)
        {
            if (!(model is AddOutlookCalendarSourceTimelineViewModel viewModel))
                throw new ArgumentException();
            return timelineEditorViewFactory.CreateTimelineEditor(viewModel);
        }
    }
}
