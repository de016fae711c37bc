/*
 * Each test checks one loading rule of TVTApplication. These are which typeDB follows from the
 * database path, which debug synchro groups are kept, that the shared Instance is handed out only
 * once loaded, and which licence pairs and blocked ids are read. Every test gets its own temp
 * TVToolsPath, deleted in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using devextreme_chunkUploadingCore.Controllers;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// TVTApplication's loading rules in-process, on files written under a temp TVToolsPath. Init reads
    /// configNv.xml from this test's own folder, so the tests that call it write it there; tests of
    /// one class do not run in parallel.
    /// </summary>
    public class WebTVTApplicationTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("tvt").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        void Write(string name, string text)
        {
            // Creates the subfolders of name first, so nested paths such as prive/... can be
            // written into a new folder.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        TVTApplication Init(string configNv)
        {
            // configNv.xml always points TVToolsPath at this test's folder; configNv adds further
            // elements inside it.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "configNv.xml"), $"<configNv><TVToolsPath>{dir}</TVToolsPath>{configNv}</configNv>");
            var app = new TVTApplication();
            app.Init();
            return app;
        }

        [Fact]
        public void SdfDatabasePathGivesTypeDB1()
        {
            Write("prive/QuaviZoOptions.xml", "<TVTOptions><typeBase>0</typeBase></TVTOptions>");
            // The options file says typeBase 0, yet a DatabasePath ending in .sdf gives typeDB 1.
            Assert.Equal(1, Init($"<DatabasePath>{dir}/data.sdf</DatabasePath>").typeDB);
        }

        [Fact]
        public void DebugSynchroGroupNeedsANameAndTwoIds()
        {
            // "B,3" has one id only and is dropped, while "A,3,7" stays with ids 3 and 7.
            var groups = Init("<debugSynchro>A,3,7¤B,3</debugSynchro>").syncMaster.syncl;
            Assert.Equal("A", Assert.Single(groups).name);
            Assert.Equal(new[] { 3, 7 }, groups[0].sol.Select(s => s.ids));
        }

        [Fact]
        public void InstanceIsSharedOnlyOnceInitialised()
        {
            // The log is a fifo, so Init waits on its first line until the fifo is opened.
            string fifo = Path.Combine(dir, "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The log name is "log", today's date as yyyyMMdd, then ".txt", created as a named
            // pipe; the test therefore needs a system with mkfifo.
            Process.Start("mkfifo", fifo).WaitForExit();
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "configNv.xml"), $"<configNv><TVToolsPath>{dir}</TVToolsPath><logfile>{dir}/log</logfile></configNv>");
            // Instance is a non-public static property, read through reflection by two threads at
            // the same time.
            var instance = typeof(TVTApplication).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);
            var loaded = new bool[2];
            var callers = new[] { 0, 1 }.Select(i => new Thread(() => loaded[i] = ((TVTApplication)instance.GetValue(null)).loaded)).ToArray();
            foreach (var caller in callers) caller.Start();
            Thread.Sleep(2500);   // the second caller waits a second before it looks again
            // Opening the fifo for reading and writing lets Init's first log write go through.
            // Both threads are joined while it is open, and each must have seen loaded as true.
            using (new FileStream(fifo, FileMode.Open, FileAccess.ReadWrite))
                foreach (var caller in callers) caller.Join();
            Assert.Equal(new[] { true, true }, loaded);
        }

        [Fact]
        public void LicencesKeepTheReadablePairs()
        {
            // Of "1,5", "2,x" and "2,3", the pair holding x is skipped, leaving 2 licences
            // totalling 5 + 3 = 8.
            Write("prive/dotnet/QuaviZoScanner/licences.xml", "<GeneralParams><command6>1,5¤2,x¤2,3</command6></GeneralParams>");
            var app = new TVTApplication { TVToolsPath = dir };
            app.loadLicences();
            Assert.Equal(2, app.tsl.Count);
            Assert.Equal(8, app.tsl.Sum(l => l.nbre));
        }

        [Fact]
        public void DoNotUpdateMasterDbKeepsPositiveIds()
        {
            // " x" is not a number and -2 is not positive, so only 4 and 9 stay, in file order.
            Write("nv/doNotUpdateMasterDb.txt", "4, x,-2,9");
            var app = new TVTApplication { TVToolsPath = dir };
            app.loadDoNotUpdateMasterDb();
            Assert.Equal(new[] { 4, 9 }, app.doNotUpdateMasterDbIds);
        }
    }
}
