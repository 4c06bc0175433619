/*
 * Writes one line at each level into a fresh temp folder. It then checks that KrFileLogger creates
 * a single file named by date and hour, and that each line has a millisecond timestamp, the level
 * tag and the message. An exception is logged by its type name and its message.
 */
using System;
using System.IO;
using Xunit;

namespace KrPosSpSDK.Tests
{
    public class KrFileLoggerTests
    {
        [Fact]
        public void WritesEachLevelToTheHourFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var logger = new KrFileLogger(dir);
                logger.Info("hello");
                logger.Warn("careful");
                logger.Error(new InvalidOperationException("boom"));
                var file = Assert.Single(Directory.GetFiles(dir));
                Assert.Matches(@"^\d{4}-\d\d-\d\d-\d\d\.log$", Path.GetFileName(file));
                var lines = File.ReadAllLines(file);
                var stamp = @"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]-";
                Assert.Matches(stamp + @"\[INFO\] hello$", lines[0]);
                Assert.Matches(stamp + @"\[WARNING\] careful$", lines[1]);
                Assert.Matches(stamp + @"\[ERROR\] System.InvalidOperationException: boom", lines[2]);
            }
            finally
            {
                // The recursive delete also removes the log file, and it runs even when an
                // assertion has failed.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EmptyFolderThrows()
        {
            Assert.Throws<ArgumentNullException>(() => new KrFileLogger(""));
        }
    }
}
