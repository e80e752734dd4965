/*
 * Supplies numeric settings read from an embedded resource. The first call to GetInt or GetDouble
 * creates the single ConstantData instance, which unpacks the resource through StreamUnpacker and
 * reads four arrays in turn. Callers pass an index into the int or double array, and an index past
 * the array's end throws IndexOutOfRangeException.
 */
using System.IO;
using System.Reflection;

internal static class Constants
{
    public static int GetInt(int index)
    {
        return ConstantData.Instance.Ints[index];
    }

    public static double GetDouble(int index)
    {
        return ConstantData.Instance.Doubles[index];
    }

    private static string GetResourceName()
    {
        // Builds the manifest resource name at run time by XOR-ing each character with 109,
        // walking the array from the end.
        var chars = "?&7\t".ToCharArray();
        for (var i = chars.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ 109);
        }
        return new string(chars);
    }

    private sealed class ConstantData
    {
        /// <summary>
        /// The static readonly initializer runs once, on first use, so the resource is read a
        /// single time per process.
        /// </summary>
        public static readonly ConstantData Instance = new ConstantData();

        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        private ConstantData()
        {
            var stream = StreamUnpacker.Unpack(Assembly.GetExecutingAssembly().GetManifestResourceStream(GetResourceName()));
            Read(stream);
        }

        private void Read(Stream stream)
        {
            var reader = new BinaryReader(stream);

            // Each section is a count masked by its own XOR key, followed by that many values. The
            // sections must appear in the order ints, longs, floats, doubles because the reader is
            // sequential. A count of zero or less leaves that array null.
            var count = reader.ReadInt32() ^ 687556597;
            if (count > 0)
            {
                Ints = new int[count];
                // Pre-decrement fills the array from its last index down to zero, so with count 3
                // the reads go to indices 2, 1, 0.
                while (--count >= 0)
                {
                    Ints[count] = reader.ReadInt32() ^ 1401776201;
                }
            }

            count = reader.ReadInt32() ^ 1350363303;
            if (count > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                {
                    // The int key widens to a long with zero upper bits, so only the low 32 bits
                    // of each value are unmasked.
                    Longs[count] = reader.ReadInt64() ^ 1821174711;
                }
            }

            count = reader.ReadInt32() ^ 1610374138;
            if (count > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                {
                    // Floats and doubles are stored without a mask.
                    Floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 2039340340;
            if (count > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                {
                    Doubles[count] = reader.ReadDouble();
                }
            }
        }
    }
}
