using System;
using NorveRio;
using Xunit;

namespace OperationsDeploys.Tests
{
    public class LogTests
    {
        [Fact]
        public void InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging()
        {
            LANDETROLog.InitializeLogging("UnitSource", "Unit_Log");
            LANDETROLog.LogInfo("info {0}", 1);
            LANDETROLog.LogError("error {0}", 2);

            string[] lines = PageHelper.Log("lanss_v9_unit_log.csv").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.EndsWith("\"INFORMATION\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: info 1\"", lines[0]);
            Assert.EndsWith("\"ERROR\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: error 2\"", lines[1]);
            Assert.EndsWith("\"CALL STACK LISTING :\"", lines[2]);
            Assert.EndsWith("\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging\"", lines[3]);
            Assert.EndsWith("\"CALL STACK LISTING END.\"", lines[lines.Length - 1]);

            // Null or empty arguments keep the current source and file.
            LANDETROLog.InitializeLogging(null, "");
            LANDETROLog.LogWarning("kept");
            Assert.Contains("\"WARNING\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: kept\"",
                PageHelper.Log("lanss_v9_unit_log.csv"));
        }
    }
}
