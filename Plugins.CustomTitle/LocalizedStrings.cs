using System;

/// <summary>
/// Looks up the part's hidden strings. The packed data they are read from is not part of this
/// source, so nothing is read.
/// </summary>
internal static class LocalizedStrings
{
    public static string ev(int id)
    {
        throw new NotSupportedException("The packed data is not part of this source.");
    }
}
