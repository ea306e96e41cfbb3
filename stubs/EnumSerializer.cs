// Stand-in for VallaLio.Seed.Serialize.EnumSerializer of the maker's framework.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaLio.Seed.Serialize
{
    public static class EnumSerializer
    {
        /// <summary>
        /// Reads a comma-separated list of names (or numbers) of T, e.g. "Monday,Friday".
        /// </summary>
        public static IEnumerable<T> Deserialize<T>(string value) where T : struct, Enum
        {
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(Enum.Parse<T>);
        }
    }
}
