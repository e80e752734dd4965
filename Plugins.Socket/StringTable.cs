/*
 * Resolves string ids to text held in an embedded resource. The first GetString call creates
 * StringResources, which unpacks the resource and reads every length-prefixed string in sequence.
 * Each string is keyed by a value derived from its byte offset, and later calls are dictionary
 * lookups.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal static class StringTable
{
    public static string GetString(int id)
    {
        return StringResources.Instance.Lookup(id);
    }

    private static string DecodeChars(int code)
    {
        // Builds the resource name at run time by XOR-ing each character with 114 and the code
        // argument. The constructor passes 0.
        var chars = "\u00135\u001D1".ToCharArray();
        for (var i = chars.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ 114 ^ code);
        }
        return new string(chars);
    }

    private sealed class StringResources
    {
        public static readonly StringResources Instance = new StringResources();

        private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();

        private StringResources()
        {
            var stream = StreamUnpacker.Unpack(Assembly.GetExecutingAssembly().GetManifestResourceStream(DecodeChars(0)));
            var reader = new BinaryReader(stream);
            var length = stream.Length;
            while (stream.Position < length)
            {
                // The key is (offset + 62) XOR 37469, so the string starting at offset 0 gets key
                // 37475. Offsets strictly increase and XOR is reversible, so keys never collide.
                _strings.Add(((int)stream.Position + 62) ^ 37469, reader.ReadString());
            }
        }

        public string Lookup(int id)
        {
            // An id that is not a key throws KeyNotFoundException.
            return _strings[id];
        }
    }
}
