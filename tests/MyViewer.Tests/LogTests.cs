/*
 * Checks how Log stores a page index for each archive path in one file at Log.LogFilePath. The
 * constructor and Dispose delete that file, so each test starts with none. The tests pin down
 * these rules: saving a path again replaces its record and moves it to the newest end, at most
 * twenty records are kept, an empty path writes nothing, and a damaged file reads as null.
 */
using System;
using System.IO;
using System.Linq;
using MyViewer.ctrl;
using Xunit;

namespace MyViewer.Tests
{
    /// <summary>
    /// All tests of the one log file beside the exe stay in this class, so they never run in parallel.
    /// </summary>
    public class LogTests : IDisposable
    {
        public LogTests()
        {
            // File.Delete does nothing when the file is absent, so the first run does not fail.
            File.Delete(Log.LogFilePath);
        }

        public void Dispose()
        {
            File.Delete(Log.LogFilePath);
        }

        [Fact]
        public void ASavedIndexIsReadBackAndSavingThePathAgainKeepsOneRecord()
        {
            Assert.True(Log.AddIndexToLog(@"C:\comics\a.zip", 4));
            Assert.True(Log.AddIndexToLog(@"C:\comics\b.zip", 2));
            Assert.True(Log.AddIndexToLog(@"C:\comics\a.zip", 7));

            Assert.Equal(7, Log.GetIndexFromLog(@"C:\comics\a.zip"));
            Assert.Equal(2, Log.GetIndexFromLog(@"C:\comics\b.zip"));
            // An unknown path reads as 0, the same as page one.
            Assert.Equal(0, Log.GetIndexFromLog(@"C:\comics\c.zip"));
            // b comes before a because saving a again moved its record to the end.
            Assert.Equal(new[] { @"C:\comics\b.zip", @"C:\comics\a.zip" }, Log.LoadLogXml().Select(log => log.FilePath));
        }

        [Fact]
        public void OnlyTheNewestTwentyPathsAreKept()
        {
            // 21 saves is one more than the cap.
            for (int i = 0; i < 21; i++)
            {
                Assert.True(Log.AddIndexToLog(@"C:\comics\" + i + ".zip", i));
            }

            var logList = Log.LoadLogXml();

            Assert.Equal(20, logList.Count);
            // The oldest record, 0.zip, is the one dropped.
            Assert.DoesNotContain(logList, log => log.FilePath == @"C:\comics\0.zip");
            Assert.Equal(20, Log.GetIndexFromLog(@"C:\comics\20.zip"));
        }

        [Fact]
        public void AnEmptyPathSucceedsWithoutWriting()
        {
            Assert.True(Log.AddIndexToLog(string.Empty, 3));
            Assert.True(Log.AddIndexToLog(null, 3));

            Assert.False(File.Exists(Log.LogFilePath));
            // A missing file loads as an empty list, whereas a damaged one loads as null.
            Assert.Empty(Log.LoadLogXml());
        }

        [Fact]
        public void ADamagedLogReadsAsNoneAndTheNextSaveReplacesIt()
        {
            // The XML is cut off partway, so it cannot be parsed.
            File.WriteAllText(Log.LogFilePath, "<ArrayOfLogStruct><LogStruct>");

            Assert.Null(Log.LoadLogXml());
            Assert.Equal(0, Log.GetIndexFromLog(@"C:\comics\a.zip"));

            Assert.True(Log.AddIndexToLog(@"C:\comics\a.zip", 5));
            Assert.Equal(5, Log.GetIndexFromLog(@"C:\comics\a.zip"));
            // The damaged content is replaced, not merged, leaving one record.
            Assert.Single(Log.LoadLogXml());
        }
    }
}
