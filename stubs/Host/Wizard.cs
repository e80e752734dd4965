// Stand-in for the host program's wizard and view types. They are WPF-side: they build here and
// are never run.
using System.ComponentModel;
using System.Windows.Input;
using Finkit.ManicTime.Shared.Logging;
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }

    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        /// <summary>This stand-in shows no window: the error goes to the log.</summary>
        public static void ShowError(object windowHost, Exception error) => ApplicationLog.WriteError(error);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecute = true;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => execute();
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public class WizardView : ViewControl
    {
        public bool NextPageAvailable { get; set; } = true;
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }
        public abstract bool IsLastPage { get; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        public object WindowHost { get; set; }

        /// <summary>Raised with the button that closes the page.</summary>
        public event Action<MessageButtons> CloseRequested;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons button) => CloseRequested?.Invoke(button);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }
}

namespace Finkit.ManicTime.Client.Views.Timelines
{
    public enum TimelineEditorViewMode
    {
        Add,
        Edit
    }

    public interface ITimelineSourceTypeWizardPage
    {
        string SourceTypeName { get; }
        string Name { get; }
        WizardModel<TimelineEditorWizardState> GetModel(TimelineEditorWizardState state);
        WizardView GetView(WizardModel<TimelineEditorWizardState> model);
    }

    public interface ITimelineEditorViewFactory
    {
        WizardView CreateTimelineEditor(WizardModel<TimelineEditorWizardState> viewModel);
    }

    /// <summary>Shows no views: this machine runs no WPF.</summary>
    public class TimelineEditorViewFactory : ITimelineEditorViewFactory
    {
        public WizardView CreateTimelineEditor(WizardModel<TimelineEditorWizardState> viewModel) =>
            throw new NotSupportedException("Views are not shown by this stand-in.");
    }
}
