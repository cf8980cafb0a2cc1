/*
 * Checks that AppendLog creates a missing nested log folder and keeps every line when many threads
 * write at once. One call runs alone first, then 200 run in parallel. All output must land in a
 * single file, and the temporary root is deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotNet.Common.Util;
using Xunit;

namespace SimpleWinService.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void CreatesMissingFolderAndAppendsEveryLineFromConcurrentCallers()
        {
            string root = Path.Combine(Path.GetTempPath(), "sls-" + Guid.NewGuid().ToString("N"));
            // Two folder levels below the fresh root are missing, so the first call must create
            // the whole chain.
            string logDir = Path.Combine(root, "a", "log");
            try
            {
                Logger.AppendLog("first", logDir);
                Parallel.For(0, 200, i => Logger.AppendLog("line " + i, logDir));

                string[] lines = File.ReadAllLines(Directory.GetFiles(logDir).Single());
                Assert.Equal("first", lines[0]);
                // Parallel.For gives no order, so both sides are sorted before comparing; a lost
                // or garbled line would still fail.
                Assert.Equal(Enumerable.Range(0, 200).Select(i => "line " + i).OrderBy(l => l), lines.Skip(1).OrderBy(l => l));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
