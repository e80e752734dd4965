using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.FileExplorer;

[DocumentRetreiver]
public class FileExplorerRetriever : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // Case is ignored, so "Explorer" matches as well.
        return string.Equals(application.ProcessName, "explorer", StringComparison.OrdinalIgnoreCase);
    }

    // The window title of a file explorer window is the folder it shows.
    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        // No title means no document for this window.
        if (string.IsNullOrEmpty(application.WindowTitle))
        {
            return null;
        }

        return new DocumentInfo
        {
            DocumentGroupName = application.WindowTitle,
            DocumentName = application.WindowTitle,
            DocumentType = "folder"
        };
    }
}
