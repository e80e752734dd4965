/*
 * Names the strings the plugin compares against: browser process names, the shared browser key and
 * document type names. Each property calls StringTable on every access, so each id must be a key
 * in the string table.
 */
namespace Plugins.Socket;

internal static class Strings
{
    internal static string BrowserIexplore => StringTable.GetString(37542);

    internal static string BrowserChrome => StringTable.GetString(37709);

    internal static string BrowserFirefox => StringTable.GetString(37701);

    internal static string BrowserEdge => StringTable.GetString(37748);

    internal static string BrowserEdgeLegacy => StringTable.GetString(37746);

    internal static string Browser => StringTable.GetString(37716);

    /// <summary>
    /// Compared with a message's DocumentType by ordinal string equality, so the case must match
    /// exactly.
    /// </summary>
    internal static string Link => StringTable.GetString(37379);

    internal static string TypeUrl => StringTable.GetString(37398);

    internal static string Site => StringTable.GetString(37420);

    internal static string File => StringTable.GetString(37593);
}
