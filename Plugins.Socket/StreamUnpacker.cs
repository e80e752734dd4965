using System;
using System.IO;

/// <summary>
/// Reads the part's packed resources. The packed data and its format are not part of this source,
/// so nothing is read.
/// </summary>
internal static class StreamUnpacker
{
    public static Stream Unpack(Stream stream)
    {
        throw new NotSupportedException("The packed data is not part of this source.");
    }
}
