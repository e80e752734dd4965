// Stand-in for the host program's log: it writes to standard error.
namespace Finkit.ManicTime.Shared.Logging;

public static class ApplicationLog
{
    public static void WriteError(Exception exception) => Console.Error.WriteLine($"error: {exception}");

    public static void WriteInfo(string message, params object[] values) =>
        Console.Error.WriteLine($"info: {message} {string.Join(", ", values)}");
}
