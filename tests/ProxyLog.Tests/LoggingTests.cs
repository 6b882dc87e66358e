/*
 * Tests that LogManager's file and debug loggers write the expected lines to files under
 * LogManager.LogDirectory. ReadLog opens those files while the loggers may still hold them, and
 * the tests check the formatted text, exception details, level filtering and the fallback for
 * debug filter flags.
 */
using System.IO;

using Proxy.Interface.Log;
using Proxy.Log;
using Proxy.PrxException;
using Xunit;

namespace ProxyLog.Tests
{
    public class LoggingTests
    {
        private static string ReadLog(string name)
        {
            string path = Path.Combine(LogManager.LogDirectory, name);
            // FileShare.ReadWrite lets the file be read while the logger still has it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LineWrittenThroughPrxLogLandsInTheProgramsLogFile()
        {
            LogManager.InitializeFileLogger("ProxyLogTestProgram");
            LogManager.PrxLog.WriteInfo("installing {0} on {1}", "db", 42);

            // The arguments are substituted into the format, and the level label is followed by
            // two spaces.
            Assert.Contains("INFO  installing db on 42", ReadLog("ProxyLogTestProgram.log"));
        }

        [Fact]
        public void SdkExceptionIsLoggedWithItsHResultAndErrorInfo()
        {
            IPrxLog log = LogManager.InitializeDebugLogger("SdkErrors", "TST", typeof(LoggingTests).Assembly);
            log.WriteException(new ProxySDKException(unchecked((int)0x80044E8E), "gateway refused"));

            // The log file name is the prefix, an underscore and the logger's name.
            string text = ReadLog("TST_SdkErrors.log");
            Assert.Contains("SdkErrors logging started: ProxyLog.Tests", text);
            // The expected error code 20110 equals the low 16 bits, 0x4E8E, of the signed HResult
            // -2147201394.
            Assert.Contains("HResult: -2147201394, Error Code 20110, Proxy Error Info gateway refused", text);
        }

        [Fact]
        public void DefaultDebugLoggerBecomesTheSharedLoggerAndFiltersByLevel()
        {
            IPrxLog log = LogManager.InitializeDebugLogger("Console", "PWC", true);

            Assert.Same(log, LogManager.PrxLog);
            Assert.True(log.IsLogLevelEnable(LogLevel.Debug));
            Assert.False(log.IsLogLevelEnable(LogLevel.VERBOSEDEBUG));
        }

        [Fact]
        public void DebugFilterFlagsFallBackToTheDefaults()
        {
            // A component with no configured flags gets back the supplied default unchanged.
            Assert.Equal(0x30UL, LogManager.GetDebugLogFilterFlags("NoSuchComponent", 0x30));
        }
    }
}
