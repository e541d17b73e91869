/*
 * Writes diagnostic entries to three per-user XML log files (error, info and debug) through static
 * methods, and migration entries to a file chosen by the caller through an instance. Each static
 * file has its own static ReaderWriterLock, taken as a writer with a 10-second timeout before
 * WriteTraceItem opens the file, trims it and appends to it. The error and info paths swallow
 * every exception, so callers never see a logging failure from them. The migration file stays open
 * between InitMigrationLog and CloseMigrationLog and is guarded by a per-instance lock. Each
 * migration write overwrites the closing </MigrateItems> tag and then writes it again.
 */
using System;
using System.IO;
using ESManager;
using System.Threading;
using System.Windows;
using System.Text;
using System.Diagnostics;
using RendaTro.Properties;

namespace RendaTro
{
    public class Log
    {
        /// <summary>
        /// All three paths sit in one folder under the roaming application-data directory, and
        /// FileStream does not create missing folders, so a missing folder sends every write into
        /// WriteTraceItem's catch path.
        /// </summary>
        static private string ERROR_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvviTix\RendaTro\ErrorLog.xml";
        static private string INFO_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvviTix\RendaTro\InfoLog.xml";
        static private string DEBUG_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EvviTix\RendaTro\DebugLog.xml";

        /// <summary>
        /// Held open from InitMigrationLog until CloseMigrationLog; while it is null, migration
        /// writes are dropped.
        /// </summary>
        private FileStream _migrationLog;
        
        /// <summary>
        /// Static, so every caller in the process shares one lock per file, and only writer locks
        /// are ever taken on these.
        /// </summary>
        static private ReaderWriterLock _errorLogLocker = new ReaderWriterLock();
        static private ReaderWriterLock _infoLogLocker = new ReaderWriterLock();
        static private ReaderWriterLock _debugLogLocker = new ReaderWriterLock();
        /// <summary>
        /// Created in InitMigrationLog together with _migrationLog, so WriteMigrateItemToFile only
        /// reaches it after its null check on the stream has passed.
        /// </summary>
        private ReaderWriterLock _migrationLogLocker;

        /// <summary>
        /// Passed to AcquireWriterLock; when it elapses, the call throws instead of waiting longer.
        /// </summary>
        private const int _writeLockTimeoutMillis = 10 * 1000;//10 seconds

        public void InitMigrationLog(string file)
        {
            // OpenOrCreate keeps any existing content, so new items are added to an earlier
            // migration log instead of replacing it.
            _migrationLog = new FileStream(file, FileMode.OpenOrCreate);
            _migrationLogLocker = new ReaderWriterLock();
        }

        public void CloseMigrationLog()
        {
            // The null check makes a repeated call, or a call before InitMigrationLog, do nothing.
            // After a successful close the field is null, so later WriteToMigrateLog calls return
            // without writing.
            if (_migrationLog != null)
            {
                try
                {
                    _migrationLog.Close();
                    _migrationLog.Dispose();
                    _migrationLog = null;
                }
                catch { }
            }
        }

        #region Static methods

        static public void DEBUG(string text = "", EventLogEntryType eType = EventLogEntryType.Information, object additionalInfo = null, int eventID = 0)
        {
            // Debug entries are written only while the Debug setting is on; otherwise the call
            // does nothing and takes no lock.
            if (Settings.Default.Debug)
            {
                try
                {
                    _debugLogLocker.AcquireWriterLock(_writeLockTimeoutMillis);
                    WriteTraceItem(new ESTraceItem(text, eType, additionalInfo, eventID), DEBUG_LOG_FILE);
                }
                finally
                {
                    _debugLogLocker.ReleaseWriterLock();
                }
            }
        }

        static public void WriteToInfoLog(string text = "", EventLogEntryType eType = EventLogEntryType.Information, object additionalInfo = null, int eventID = 0)
        {
            WriteTraceItemToInfoLog(new ESTraceItem(text, eType, additionalInfo, eventID));
        }

        static public void WriteToErrorLog(string text = "", EventLogEntryType eType = EventLogEntryType.Error, object additionalInfo = null, int eventID = 0)
        {
            WriteTraceItemToErrorLog(new ESTraceItem(text, eType, additionalInfo, eventID));
        }

        /// <summary>
        /// Overload that builds the entry from an exception; here text defaults to null, not an
        /// empty string.
        /// </summary>
        static public void WriteToErrorLog(Exception ex, string text = null, EventLogEntryType eType = EventLogEntryType.Error, object additionalInfo = null, int eventID = 0)
        {
            WriteTraceItemToErrorLog(new ESTraceItem(ex, text, eType, additionalInfo, eventID));
        }

        static private void WriteTraceItemToErrorLog(ESTraceItem traceItem)
        {
            try
            {
                // A timeout here throws into the empty catch below, so the entry is dropped
                // silently.
                _errorLogLocker.AcquireWriterLock(_writeLockTimeoutMillis);
                WriteTraceItem(traceItem, ERROR_LOG_FILE);
            }
            catch { }
            finally
            {
                // Checked because the lock is not held after a timed-out AcquireWriterLock, and
                // releasing a lock that is not held throws.
                if (_errorLogLocker.IsWriterLockHeld)
                {
                    _errorLogLocker.ReleaseWriterLock();
                }
            }
        }

        static private void WriteTraceItemToInfoLog(ESTraceItem traceItem)
        {
            try
            {
                _infoLogLocker.AcquireWriterLock(_writeLockTimeoutMillis);
                WriteTraceItem(traceItem, INFO_LOG_FILE);
            }
            catch { }
            finally
            {
                if (_infoLogLocker.IsWriterLockHeld)
                {
                    _infoLogLocker.ReleaseWriterLock();
                }
            }
        }

        static private void WriteTraceItem(ESTraceItem traceItem, string file)
        {
            FileStream logFile = null;
            try
            {
                logFile = new FileStream(file, FileMode.OpenOrCreate);

                // log file cannot be larger than 3 megabytes...remove older half of the log.
                if (logFile.Length >= 3000000L)
                {
                    byte[] logFileContents = new byte[logFile.Length / 2L];
                    // Reads the newer half. For a length of 3,000,001 the buffer holds 1,500,000
                    // bytes and the seek goes to 1,500,001, so the last 1,500,000 bytes are read.
                    // For 3,000,000 the seek goes to 1,500,000.
                    logFile.Seek((logFile.Length % 2L) == 1L ? (logFile.Length / 2L) + 1L : (logFile.Length / 2L), SeekOrigin.Begin);
                    logFile.Read(logFileContents, 0, logFileContents.Length);
                    // The stream is closed and reopened below with FileMode.Create, which
                    // truncates the file before the kept half is written back.
                    logFile.Close();
                    string text = Encoding.UTF8.GetString(logFileContents);
                    // we have to find the beginning of a tag and cut everything before that tag
                    int iTraceEntryStart = text.IndexOf("<TraceEntry>");
                    // If the kept half contains no <TraceEntry> start, the text is kept whole,
                    // starting at whatever byte the midpoint fell on.
                    if (iTraceEntryStart != -1)
                    {
                        text = text.Substring(iTraceEntryStart);
                    }
                    logFile = new FileStream(file, FileMode.Create);
                    // A new <TraceEntries> opening tag is put in front, because the cut removed
                    // the original one; the stream is left positioned after this text for the new
                    // entry.
                    byte[] barr = Encoding.Default.GetBytes("<TraceEntries>"+Environment.NewLine + "\t" + text);
                    logFile.Write(barr, 0, barr.Length);
                }
                // Verbose output is requested only when the entry carries additional info.
                traceItem.WriteToFile(logFile, traceItem.AdditionalInfo != null);
            }
            catch (Exception xe)
            {
                try
                {
                    // If opening, trimming or writing failed, the file is recreated empty. It gets
                    // a verbose entry describing that failure, then the entry being logged, and
                    // all earlier content is lost.
                    using (FileStream newFile = new FileStream(file, FileMode.Create))
                    {
                        ESTraceItem ti = new ESTraceItem(xe);
                        ti.WriteToFile(newFile, bVerbose: true);
                        traceItem.WriteToFile(newFile, bVerbose: traceItem.AdditionalInfo != null);
                    }
                }
                catch (Exception xe1)
                {
                    // If this fallback fails too, the failure is shown to the user only when
                    // ShowLogFileExceptions is on; otherwise it is ignored.
                    if (Settings.Default.ShowLogFileExceptions)
                    {
                        MessageBox.Show("Error occurred while trying to write to log file: " + Environment.NewLine
                            + xe1.Message + Environment.NewLine + Environment.NewLine
                            + "Log file entry: " + Environment.NewLine
                            + xe.Message);
                    }
                }
            }
        }

        #endregion

        #region non static methods
        
        public void WriteToMigrateLog(string text = "", object additionalInfo = null)
        {
            // Verbose output, and with it the AdditionalInfo element, depends only on
            // additionalInfo being non-null.
            WriteMigrateItemToFile(new MigrateItem(text, additionalInfo), additionalInfo != null);
        }

        private void WriteMigrateItemToFile(MigrateItem migrateItem, bool bVerbose)
        {
            // Entries written before InitMigrationLog or after CloseMigrationLog are dropped
            // without error.
            if(_migrationLog == null)
            {
                return;
            }

            try
            {
                _migrationLogLocker.AcquireWriterLock(_writeLockTimeoutMillis);
                if (_migrationLog.CanWrite && _migrationLog.CanSeek)
                {
                    // Holds the negated length of the end tag, -15, which serves both as the seek
                    // offset from the end and, negated again, as the minimum file length.
                    int lengthOfEndTag = -"</MigrateItems>".Length;
                    if (_migrationLog.Length >= -lengthOfEndTag)
                    {
                        // Moves 15 bytes back from the end so the new item overwrites the closing
                        // tag, which the buffer writes again at its end. This relies on the file
                        // ending in that tag exactly as written here.
                        _migrationLog.Seek(lengthOfEndTag, SeekOrigin.End);
                    }
                    else if (_migrationLog.Length == 0)
                    {
                        // An empty file gets the opening tag first. A file of 1 to 14 bytes
                        // matches neither branch and is written at the stream's current position.
                        byte[] bStart = Encoding.Default.GetBytes(@"<MigrateItems>" + Environment.NewLine);
                        _migrationLog.Write(bStart, 0, bStart.Length);
                    }
                    // Continuation lines of a multi-line message are indented under the Message
                    // element.
                    string sText = migrateItem.Text.Replace("\n", Environment.NewLine + "\t\t");
                    string sWriteBuffer = "\t<MigrateItem>" + Environment.NewLine + "\t\t" + @"<Message>" + sText + @"</Message>" + System.Environment.NewLine;
                    if (bVerbose && migrateItem.AdditionalInfo != null)
                    {
                        string sAdditionalInfo = migrateItem.AdditionalInfo.ToString();
                        if (!string.IsNullOrEmpty(sAdditionalInfo))
                        {
                            sAdditionalInfo = sAdditionalInfo.Replace("\n", Environment.NewLine + "\t\t\t");
                            sWriteBuffer += "\t\t<AdditionalInfo>" + Environment.NewLine + "\t\t\t" + sAdditionalInfo + Environment.NewLine + "\t\t</AdditionalInfo>" + Environment.NewLine;
                        }
                    }
                    sWriteBuffer += "\t</MigrateItem>" + System.Environment.NewLine;
                    sWriteBuffer += "</MigrateItems>";

                    byte[] buffer = Encoding.Default.GetBytes(sWriteBuffer);
                    _migrationLog.Write(buffer, 0, buffer.Length);
                    // Flushed so the item and its closing tag reach the file before the lock is
                    // released.
                    _migrationLog.Flush();
                }
            }
            catch { }
            finally
            {
                if (_migrationLogLocker.IsWriterLockHeld)
                {
                    _migrationLogLocker.ReleaseWriterLock();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// an entry that is written to the migration log
    /// </summary>
    public class MigrateItem
    {
        /// <summary>
        /// the message that is logged
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// the time when the entry was created (UTC).
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// additional log info.
        /// </summary>
        public object AdditionalInfo { get; set; }


        public MigrateItem(string sText = "", object additionalInfo = null)
        {
            this.Text = sText;
            // Taken when the item is constructed, in UTC.
            this.Time = DateTime.UtcNow;
            this.AdditionalInfo = additionalInfo;
        }
    }
}
