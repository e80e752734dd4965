using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.FileExplorer;
using Plugins.MsProject;

namespace Tests;

public class DocumentTrackingTests
{
    internal static string[] Run(params string[] args)
    {
        var output = new StringWriter();
        // Each run gets a new temporary data folder, so runs share no stored state.
        Commands.Run(new[] { "--data", Directory.CreateTempSubdirectory().FullName }.Concat(args).ToArray(), output);
        // Output is split on the platform's line break, and blank lines are dropped.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void PluginsCommandLoadsTheRetrieversAndReportsTheSocketPart()
    {
        var lines = Run("plugins");

        Assert.Contains("Plugins.FileExplorer: loaded", lines);
        Assert.Contains("Plugins.MsProject: loaded", lines);
        Assert.Contains("Plugins.Socket: not loaded: NotSupportedException: The packed data is not part of this source.", lines);
        Assert.Contains("document retriever 0: Plugins.FileExplorer.FileExplorerRetriever", lines);
        Assert.Contains("document retriever 0: Plugins.MsProject.MsProjectRetriever", lines);
        Assert.Contains("Plugins.CustomTitle: services registered, but CustomTitlePlugin not created: NotSupportedException: The packed data is not part of this source.", lines);
        // CustomTitleRetreiver, at call order 11, must be the last retriever listed.
        Assert.Equal("document retriever 11: Plugins.CustomTitle.CustomTitleRetreiver", lines.Last(line => line.StartsWith("document retriever")));
    }

    [Fact]
    public void DocumentCommandGivesTheExplorerFolder()
    {
        Assert.Contains(@"FileExplorerRetriever: document C:\Users\ann\Documents | group C:\Users\ann\Documents | type folder",
            Run("document", "explorer", @"C:\Users\ann\Documents"));
    }

    [Fact]
    public void DocumentCommandReportsTheHiddenRulesFileNameAndGoesOn()
    {
        // The rules file error is reported for that retriever alone, and the command still ends
        // with "no document".
        var lines = Run("document", "notepad", "a.txt - Notepad");

        Assert.Contains("CustomTitleRetreiver: error: NotSupportedException: The packed data is not part of this source.", lines);
        Assert.Equal("no document", lines.Last());
    }

    /// <summary>
    /// An empty title gives no document even for the explorer process, and a title alone is not
    /// enough for another process.
    /// </summary>
    [Theory]
    [InlineData("EXPLORER", "", false)]
    [InlineData("notepad", "C:\\Temp", false)]
    [InlineData("Explorer", "C:\\Temp", true)]
    public void ExplorerRetrieverAnswersOnlyExplorerWindowsWithATitle(string process, string title, bool answers)
    {
        var document = new FileExplorerRetriever().GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title });

        Assert.Equal(answers, document != null);
    }

    [Fact]
    public void ProjectRetrieverLeavesOtherProcessesWithoutAskingCom()
    {
        // GetDocument checks the process before GetDocumentInfo, so a non-matching process never
        // reaches the COM lookup.
        Assert.Null(new MsProjectRetriever().GetDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "Plan.mpp - Project" }));
    }
}
