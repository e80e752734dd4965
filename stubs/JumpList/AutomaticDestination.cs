// Stand-in for the jump-list library. Jump lists are a Windows binary format that no served package
// reads; this stand-in reads no file and says so.
namespace JumpList.Automatic;

/// <summary>One application's automatic jump list: the paths of its recent files, newest first.</summary>
public class AutomaticDestination
{
    public IReadOnlyList<string> Paths { get; init; }
}

public static class AutomaticDestinationLoader
{
    public static AutomaticDestination Load(string path) =>
        throw new NotSupportedException($"Reading the jump-list file {path} is not part of this stand-in.");
}
