using System;
using System.IO;
using System.Linq;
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
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        TVTApplication Init(string configNv)
        {
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "configNv.xml"), $"<configNv><TVToolsPath>{dir}</TVToolsPath>{configNv}</configNv>");
            var app = new TVTApplication();
            app.Init();
            return app;
        }

        [Fact]
        public void SdfDatabasePathGivesTypeDB1()
        {
            Write("prive/QuaviZoOptions.xml", "<TVTOptions><typeBase>0</typeBase></TVTOptions>");
            Assert.Equal(1, Init($"<DatabasePath>{dir}/data.sdf</DatabasePath>").typeDB);
        }

        [Fact]
        public void DebugSynchroGroupNeedsANameAndTwoIds()
        {
            var groups = Init("<debugSynchro>A,3,7¤B,3</debugSynchro>").syncMaster.syncl;
            Assert.Equal("A", Assert.Single(groups).name);
            Assert.Equal(new[] { 3, 7 }, groups[0].sol.Select(s => s.ids));
        }

        [Fact]
        public void LicencesKeepTheReadablePairs()
        {
            Write("prive/dotnet/QuaviZoScanner/licences.xml", "<GeneralParams><command6>1,5¤2,x¤2,3</command6></GeneralParams>");
            var app = new TVTApplication { TVToolsPath = dir };
            app.loadLicences();
            Assert.Equal(2, app.tsl.Count);
            Assert.Equal(8, app.tsl.Sum(l => l.nbre));
        }

        [Fact]
        public void DoNotUpdateMasterDbKeepsPositiveIds()
        {
            Write("nv/doNotUpdateMasterDb.txt", "4, x,-2,9");
            var app = new TVTApplication { TVToolsPath = dir };
            app.loadDoNotUpdateMasterDb();
            Assert.Equal(new[] { 4, 9 }, app.doNotUpdateMasterDbIds);
        }
    }
}
