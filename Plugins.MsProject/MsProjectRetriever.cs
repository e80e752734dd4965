/*
 * Reports the open Microsoft Project document. CheckForProcess matches only processes named
 * winproj, ignoring case. GetDocumentInfo then attaches to the running MSProject.Application COM
 * object, reads its active project's name and turns it into a DocumentInfo. The COM reference is
 * released in a finally block on every path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Common.Win32.COM;

namespace Plugins.MsProject
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UnlimitedDuration)]
    public class MsProjectRetriever : DocumentRetreiverBase
    {
        readonly Dictionary<string, DocumentInfo> documents = new Dictionary<string, DocumentInfo>();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "winproj", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetDocumentInfoInternal();

        DocumentInfo GetDocumentInfoInternal()
        {
            DocumentInfo ret;

            dynamic app = null;
            try
            {
                app = MarshalEx.GetActiveObject("MSProject.Application");
                // Any exception from these COM calls propagates to the caller once the finally
                // block has run.
                var name = ReflectionDynamicWrapperExtension.Wrap(ReflectionDynamicWrapperExtension.Wrap(app).ActiveProject).Name;

                // A null or empty name yields null, meaning no document.
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }

                ret = new DocumentInfo
                {
                    DocumentGroupName = System.IO.Path.GetDirectoryName(name),
                    DocumentName = name,
                    DocumentType = "application"
                };
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }

            return ret;
        }
    }
}
