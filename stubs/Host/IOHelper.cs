// Stand-in for the host program's I/O helper.
using System.IO;

namespace Finkit.ManicTime.Shared.Helpers;

public static class IOHelper
{
    /// <summary>Runs the action, trying again a few times while the file is busy.</summary>
    public static void PerformIOActionWithRetry(Action action, int attempts = 3)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (IOException) when (attempt < attempts)
            {
                Thread.Sleep(100);
            }
        }
    }
}
