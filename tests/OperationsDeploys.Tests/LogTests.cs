/*
 * Checks the static LANDETROLog CSV logger. InitializeLogging sets the source and a file named
 * from the lowercased name, here lanss_v9_unit_log.csv in the test log folder. Each entry ends
 * with its level, its source and the calling Class.Method ahead of the message, and an error entry
 * is followed by a call-stack block.
 */
using System.IO;
using NorveRio;
using Xunit;

namespace OperationsDeploys.Tests
{
    public class LogTests
    {
        [Fact]
        public void InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging()
        {
            string file = Path.Combine(PageHelper.LogDir, "lanss_v9_unit_log.csv");
            LANDETROLog.InitializeLogging("UnitSource", "Unit_Log");
            LANDETROLog.LogInfo("info {0}", 1);
            LANDETROLog.LogError("error {0}", 2);

            // The first two lines assume the file held nothing before this test.
            string[] lines = File.ReadAllLines(file);
            Assert.EndsWith("\"INFORMATION\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: info 1\"", lines[0]);
            Assert.EndsWith("\"ERROR\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: error 2\"", lines[1]);
            Assert.EndsWith("\"CALL STACK LISTING :\"", lines[2]);
            Assert.EndsWith("\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging\"", lines[3]);
            Assert.EndsWith("\"CALL STACK LISTING END.\"", lines[lines.Length - 1]);

            // Null or empty arguments keep the current source and file.
            LANDETROLog.InitializeLogging(null, "");
            LANDETROLog.LogWarning("kept");
            Assert.Contains("\"WARNING\",\"UnitSource\",\"LogTests.InfoAndErrorEntriesReachTheCsvFileNamedByInitializeLogging: kept\"",
                File.ReadAllText(file));
        }
    }
}
