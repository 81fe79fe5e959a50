// Stand-in for the project's hidden string table (z.ResourceStrings): the code reads its own
// strings and resource names from it by offset, and they stay hidden. Nothing is decoded here:
// each offset gets a distinct text made from the offset alone (a timestamp that many
// milliseconds past 1970-01-01), which names what the code names by it.
using System;
using System.Globalization;

namespace z
{
    internal static class ResourceStrings
    {
        internal static string awr(int offset)
        {
            return new DateTime(1970, 1, 1).AddMilliseconds(offset).ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
