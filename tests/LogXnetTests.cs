/*
 * Checks LogXnet's config reading, its writing to the day's log file, and its removal of old
 * files, in the fixed order that ByMethodName gives. WriteConfig writes a temporary JSON config
 * whose only LogDefine is for the DB label. Step2 shuts the log down, and Step3 reads a config
 * again afterwards.
 */
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Backend.Tests
{
    /// <summary>
    /// Runs the LogXnet tests in name order: LogXnet and ChannelLogger are static, and Shutdown ends
    /// the log for the whole process.
    /// </summary>
    public class ByMethodName : ITestCaseOrderer
    {
        /// <summary>
        /// The Step1_ to Step3_ prefixes make name order the run order.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name);
    }

    [TestCaseOrderer("Backend.Tests.ByMethodName", "Backend.Tests")]
    public class LogXnetTests
    {
        static string WriteConfig(string outputFilePath, string logLevel, bool autoRemove)
        {
            string path = Path.GetTempFileName();
            // With $$, single braces stay JSON and double braces interpolate.
            File.WriteAllText(path, $$"""
                {
                  "AutoRemoveEnable": {{(autoRemove ? "true" : "false")}},
                  "AutoRemoveIntervalDay": 30,
                  "OutputFilePath": "{{outputFilePath}}",
                  "LogLevel": "{{logLevel}}",
                  "LogDefines": [ { "LogLevel": "Information", "LogLabel": "DB", "ForeColorRGB": "#00FF00" } ]
                }
                """);
            return path;
        }

        [Fact]
        public void Step1_ReadConfigWithUnknownLevelReturnsFalse()
        {
            Assert.False(LogXnet.ReadConfig(WriteConfig("testlogs", "Verbose", false)));
        }

        [Fact]
        public void Step2_WriteLineReachesTheDaysFileBeforeShutdownReturns()
        {
            Assert.True(LogXnet.ReadConfig(WriteConfig("testlogs", "Debug", false)));
            string mark = Guid.NewGuid().ToString();
            LogXnet.WriteLine("saved " + mark, LogXLabel.DB);
            LogXnet.WriteLine("other " + mark, LogXLabel.SOCKET);
            LogXnet.Shutdown();

            DateTime today = DateTime.Now;
            // Files sit under the output folder, then a folder for the year, then one for the
            // month without a leading zero, then a file named for the day.
            string file = Path.Combine(AppContext.BaseDirectory, "testlogs", $"{today.Year}", $"{today.Month}", today.ToString("yyyy-MM-dd") + ".log");
            string text = File.ReadAllText(file);
            Assert.Contains("[DB] saved " + mark, text);
            // SOCKET has no LogDefine in this config, so its line shows DEFAULT.
            Assert.Contains("[DEFAULT] other " + mark, text);
        }

        [Fact]
        public async Task Step3_AutoRemoveDeletesAnOldFileInAFolderMadeAfterStart()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "oldlogs");
            // Clearing the folder first makes sure it is created only after ReadConfig, which is
            // the case this test covers.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Assert.True(LogXnet.ReadConfig(WriteConfig("oldlogs", "Debug", true)));
            await Task.Delay(2000);

            string old = Path.Combine(dir, "2020", "1", "2020-01-01.log");
            Directory.CreateDirectory(Path.GetDirectoryName(old)!);
            File.WriteAllText(old, "");
            // Polls once a second, up to 70 times, giving the removal pass about 70 seconds to
            // delete the file.
            for (int i = 0; i < 70 && File.Exists(old); i++)
                await Task.Delay(1000);
            Assert.False(File.Exists(old));
        }
    }
}
