/*
 * Reads the constants file once, on first use, into a table of raw strings keyed by
 * ExtConstantKind, then parses an entry on request as one integer or as a comma-separated integer
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaxyReimagined.Files;

namespace GalaxyReimagined.Misc
{
    internal static class ExtConstants
    {
        private static bool _Loaded;
        private static Dictionary<ExtConstantKind, string> _RawConstants = [];

        public static int GetIntConstant(ExtConstantKind label)
        {
            EnsureLoaded();
            // A missing entry is stored as the empty string, which int.Parse rejects with a
            // FormatException.
            return int.Parse(_RawConstants[label]);
        }

        public static int[] GetIntArrayConstant(ExtConstantKind label)
        {
            EnsureLoaded();
            string rawConstant = _RawConstants[label];
            if (rawConstant.Length == 0)
                return [];
            // E.g. "4,8,15" becomes [4, 8, 15]; an empty entry has already returned an empty array
            // above instead of failing.
            return rawConstant.Split(',').Select(e => int.Parse(e)).ToArray();
        }

        public static void EnsureLoaded()
        {
            if (!_Loaded)
            {
                _Loaded = true;
                var dataItem = DataItemReader.LoadFromFile(PathConstants.EXTERNAL_CONSTANTS_FILE);
                foreach (var label in Enum.GetValues<ExtConstantKind>())
                {
                    // Every enum member gets an entry, with "" passed as the fallback, so the
                    // lookups above find a key for any defined label.
                    _RawConstants.Add(label, dataItem.GetChildValue(Utils.ConvertEnumToFileLabel(label), ""));
                }
            }
        }
    }
}
