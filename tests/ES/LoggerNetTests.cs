/*
 * Checks that a logger, initialised from an ESConfig with logging on and a log file set, writes an
 * Info entry and leaves out a Debug one. It also checks that IsTraceEnabled agrees for both
 * levels.
 */
using System.IO;
using ESObjects;
using EvviTix.ES;
using EvviTix.ES.Managed;
using Xunit;

namespace Backend.Tests.ES
{
    public class LoggerNetTests
    {
        [Fact]
        public void WritesAnEnabledLevelAndSkipsADisabledOne()
        {
            string logFile = Path.GetTempFileName();
            try
            {
                // Logging on with a log file but no trace file: Info is enabled, Debug is not.
                ESConfig config = new ESConfig { EnableLogging = true, LogFile = logFile };
                // The language object is given a folder, a base name and a culture; the temp
                // folder serves as the folder here.
                LoggerNet logger = new LoggerNet(new LanguageNet(Path.GetTempPath(), "Language", "en"));
                logger.Initialize(new ConfigNet(config));

                // The written line should hold level, section and message in that order, as "Info
                // Cubes cube list read".
                logger.WriteLog(LogLevel.Info, AppSection.Cubes, "cube list read", "", 12, "Cubes.cs", "Read");
                logger.WriteLog(LogLevel.Debug, AppSection.Cubes, "cube list detail", "", 13, "Cubes.cs", "Read");

                string text = File.ReadAllText(logFile);
                Assert.Contains("Info Cubes cube list read", text);
                Assert.DoesNotContain("cube list detail", text);
                Assert.True(logger.IsTraceEnabled(AppSection.Cubes, LogLevel.Info));
                Assert.False(logger.IsTraceEnabled(AppSection.Cubes, LogLevel.Debug));
            }
            finally
            {
                // Deleting in finally removes the temporary file even when an assertion fails.
                File.Delete(logFile);
            }
        }
    }
}
