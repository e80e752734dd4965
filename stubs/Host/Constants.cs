// Stand-in for the host program's constants.
namespace Finkit.ManicTime.Shared;

public static class Constants
{
    /// <summary>The prefix of the host's setting names.</summary>
    public const string RootNamespace = "Host";
}
