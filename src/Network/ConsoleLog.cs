using System.Collections.Generic;
using System.Linq;

namespace Network
{
    /// <summary>
    /// The last lines of the application's log, for the debug console.
    /// </summary>
    public static class ConsoleLog
    {
        private const int MaxLines = 100;
        private static readonly List<string> lines = new List<string>();

        /// <summary>Counts the lines logged, so a reader sees when there are new ones.</summary>
        public static int LogCounter { get; private set; }

        public static void Add(string line)
        {
            lines.Add(line);
            if (lines.Count > MaxLines)
                lines.RemoveAt(0);
            LogCounter++;
        }

        public static void Clear()
        {
            lines.Clear();
            LogCounter++;
        }

        /// <summary>The kept lines; collapsed, repeated lines show once with their count.</summary>
        public static string GetLogTail(bool collapse)
        {
            if (!collapse)
                return string.Join("\n", lines);
            return string.Join("\n", lines.GroupBy(l => l).Select(g => g.Count() > 1 ? g.Key + " (" + g.Count() + ")" : g.Key));
        }
    }
}
