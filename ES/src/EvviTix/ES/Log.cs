using System;
using System.Text;

namespace EvviTix.ES
{
    /// <summary>
    /// The layout of one log entry, shared by every writer of the engine's logs.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// One line: local time, milliseconds since the log timer was reset, level, section, who
        /// asked, the message, the details when there are any, and where it was written from.
        /// For example "2024-05-01 10:00:00.000 +12ms Info Cubes [admin] Loaded 3 cubes
        /// (TM1APINetManager.CubesAndDimensions.cs:466 TM1ServerCubes)".
        /// </summary>
        public static string FormatEntry(DateTime time, long elapsedMilliseconds, LogLevel level, AppSection section, LogInfo info,
            string message, string details, int sourceLineNumber, string fileName, string function)
        {
            StringBuilder entry = new StringBuilder();
            entry.Append(time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            entry.Append(" +").Append(elapsedMilliseconds).Append("ms ");
            entry.Append(level).Append(' ').Append(section);
            if (info != null)
                entry.Append(" [").Append(info.UserName).Append(string.IsNullOrEmpty(info.RequestID) ? "" : " " + info.RequestID).Append(']');
            entry.Append(' ').Append(message);
            if (!string.IsNullOrEmpty(details))
                entry.Append(" | ").Append(details);
            entry.Append(" (").Append(fileName).Append(':').Append(sourceLineNumber).Append(' ').Append(function).Append(')');
            return entry.ToString();
        }
    }
}
