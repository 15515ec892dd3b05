/*
 * Checks the water vapour pressure table, and the level, message and exception text that
 * LoggerHelper writes.
 */
using MetV6.Tool;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace StrandTest.Tests
{
    public class MetV6Tests
    {
        [Fact]
        public void WaterVapourTableCoversMinus20To39()
        {
            var table = CalcParm.GetPartialPressureOfWaterVapor();

            // One entry per whole degree from -20 to 39, so 40 is missing.
            Assert.Equal(60, table.Count);
            Assert.Equal(0.3169, table[25]);
            Assert.Throws<KeyNotFoundException>(() => table[40]);
        }

        [Fact]
        public void LoggerHelperLogsMessageAndExceptionAtLevel()
        {
            var memory = new MemoryTarget { Layout = "${level}|${message}|${exception:format=message}" };
            var config = new LoggingConfiguration();
            // Only the logger named after LoggerHelper's full type name is captured, and the
            // global NLog configuration is replaced.
            config.AddRuleForAllLevels(memory, typeof(LoggerHelper).FullName);
            LogManager.Configuration = config;

            LoggerHelper._.Warn("IAP frame check error", new TimeoutException("no reply"));
            LoggerHelper._.Debug("frame sent");

            Assert.Contains("Warn|IAP frame check error|no reply", memory.Logs);
            Assert.Contains("Debug|frame sent|", memory.Logs);
        }
    }
}
