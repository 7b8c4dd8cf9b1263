using System.Collections.Generic;

/// <summary>
/// String table of the application's fixed format texts, looked up by their ids.
/// </summary>
internal static class StringTable
{
    internal static class Texts
    {
        /// <summary>
        /// Each entry is a composite format string for string.Format, so callers must pass as many
        /// arguments as the entry has placeholders.
        /// </summary>
        private static readonly Dictionary<int, string> texts = new Dictionary<int, string>
        {
            { 266, "{0}\r\n---> {1}" },
            { 296, "{0} Version {1}" },
            { 330, "OS Version: {0}" },
            { 364, "PrivateMemorySize: {0}" },
            { 412, "Is 64 Bit OS: {0}" },
            { 450, "Is 64 Bit Process: {0}" },
            { 498, "Message: {0}" },
            { 526, "StackTrace: {0}" },
            { 982, "{0} ({1})" },
        };

        internal static string GetString(int id)
        {
            // An id not in the table throws KeyNotFoundException; there is no fallback text.
            return texts[id];
        }
    }
}
