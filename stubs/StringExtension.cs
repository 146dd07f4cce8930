// Stand-in for the string helpers of the maker's ZENSANIA.Data.
using System;

namespace ZENSANIA.Data
{
    public static class StringExtension
    {
        public static bool StartsWithEx(this string value, string prefix, StringComparison comparison)
        {
            return value.StartsWith(prefix, comparison);
        }
    }
}
