using System;
using System.Diagnostics;
using System.IO;
using ESObjects;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// Writes log entries to the files the configuration names. Nothing is written until
    /// Initialize has run with EnableLogging set. Levels Log to Info go to LogFile and levels
    /// Trace and deeper to TraceFile; a level whose file is not set is off.
    /// </summary>
    public class LoggerNet
    {
        private readonly object _lock = new object();
        private readonly Stopwatch _timer = Stopwatch.StartNew();
        private bool _enabled;
        private string _logFile;
        private string _traceFile;
        private LogInfo _info;

        public LoggerNet(LanguageNet language)
        {
        }

        /// <summary>
        /// Reads the switch and the file names from the configuration; calling it again applies
        /// changed settings.
        /// </summary>
        public void Initialize(ConfigNet config)
        {
            ESConfig esConfig = config.GetESConfig();
            lock (_lock)
            {
                _enabled = esConfig.EnableLogging;
                _logFile = esConfig.LogFile;
                _traceFile = esConfig.TraceFile;
            }
        }

        /// <summary>
        /// True when an entry at this level would be written. Every section is logged alike.
        /// </summary>
        public bool IsTraceEnabled(AppSection section, LogLevel level)
        {
            return !string.IsNullOrEmpty(FileFor(level));
        }

        /// <summary>
        /// Appends one entry, laid out by Log.FormatEntry, when its level is on.
        /// </summary>
        public void WriteLog(LogLevel level, AppSection section, string message, string details, int sourceLineNumber, string fileName, string function)
        {
            lock (_lock)
            {
                string file = FileFor(level);
                if (string.IsNullOrEmpty(file))
                    return;
                string entry = Log.FormatEntry(DateTime.Now, _timer.ElapsedMilliseconds, level, section, _info,
                    message, details, sourceLineNumber, fileName, function);
                File.AppendAllText(file, entry + Environment.NewLine);
            }
        }

        /// <summary>
        /// Entries written from now on carry this user and request; null removes them.
        /// </summary>
        public void SetLogInfo(LogInfo info)
        {
            lock (_lock)
                _info = info;
        }

        /// <summary>
        /// Restarts the count of milliseconds that each entry shows.
        /// </summary>
        public void ResetLogTimer()
        {
            lock (_lock)
                _timer.Restart();
        }

        private string FileFor(LogLevel level)
        {
            if (!_enabled || level == LogLevel.None)
                return null;
            return level >= LogLevel.Trace ? _traceFile : _logFile;
        }
    }
}
