namespace Hashing
{
    /// <summary>
    /// The program's hidden strings. They stay hidden: each lookup gives the marker "#" and the
    /// number, never an empty string, since callers hand the result to string.Replace.
    /// </summary>
    internal static class CryptoHelper
    {
        public static string LookupString(int id)
        {
            return "#" + id;
        }
    }
}
