/*
 * Reports whether the active process shows private browsing content, using the privacy flag from
 * the cached browser message for that process.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[ApplicationStatusProvider(ApplicationStatusPriority =  ApplicationStatusPriority.Low)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
        var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

        // True maps to Ignored and false maps to Normal. Null, meaning no flag is known, is
        // returned as null.
        return isPrivate == null ? null : isPrivate == true ? ApplicationStatus.Ignored : ApplicationStatus.Normal;
    }
}
