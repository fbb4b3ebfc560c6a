using System;
using System.IO;
using NLog;
using Seagull.Framework.Logging;
using Seagull.Framework.Logging.Targets;
using Xunit;
using LogLevel = Seagull.Framework.Logging.LogLevel;

namespace Framework.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogReachesTheConfiguredTargetFromItsLowestLevelUp()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var configuration = new LoggerConfiguration();
                configuration.Targets.Add(new LoggerColoredConsoleLogTarget { Layout = "${level}|${logger}|${message}", LowestLogLevel = LogLevel.Info });
                configuration.Initialize();

                var log = new Log();
                log.Info("printed {0} labels", 3);
                log.Warning("paper low");
                log.Trace("not written");
                LogManager.Flush();
            }
            finally
            {
                Console.SetOut(console);
                LogManager.Configuration = null;
            }

            string text = output.ToString();
            Assert.Contains("Info|Framework.Tests.LoggingTests|printed 3 labels", text);
            Assert.Contains("Warn|Framework.Tests.LoggingTests|paper low", text);
            Assert.DoesNotContain("not written", text);
        }
    }
}
