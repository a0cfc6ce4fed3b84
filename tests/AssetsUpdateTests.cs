using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using LocalServer;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class AssetsUpdateTests : IDisposable
    {
        const string Bundled = "2.1.0 (Icon Fix)", Newer = "2.2.0 (Test)";
        readonly string folder = Path.Combine(Path.GetTempPath(), "poemate-tests", "server-" + Guid.NewGuid().ToString("N"));
        Server server;

        public void Dispose()
        {
            server?.Stop();
            Environment.SetEnvironmentVariable("POEMATE_ASSETS_URL", null);
            SkillTreeAssetsVersion.Downloaded = SkillTreeAssetsVersion.Internal;
        }

        static bool Wait(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 10000) Thread.Sleep(50);
            return done();
        }

        // Serves version "2.2.0 (Test)": the bundled tree with node 58833 renamed, its atlases and textures, background.png 2x3 px.
        void Serve(bool withZip = true)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "POEMateAssets.json"), "{\"Version\":\"" + Newer + "\",\"VersionNumeric\":2200}");
            server = LocalFileServer.Start(folder);
            Environment.SetEnvironmentVariable("POEMATE_ASSETS_URL", server.Url);
            if (!withZip) return;
            string content = Path.Combine(folder, "content"), assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            Directory.CreateDirectory(content);
            foreach (string f in Directory.GetFiles(assets).Where(f => f.EndsWith(".png") || f.EndsWith("s.json") || f.EndsWith("Tree.json")))
                File.Copy(f, Path.Combine(content, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(content, "POESkillTree.json"), File.ReadAllText(Path.Combine(assets, "POESkillTree.json")).Replace("\"dn\":\"Strength\"", "\"dn\":\"Brute Strength\""));
            File.WriteAllBytes(Path.Combine(content, "background.png"), Png(2, 3));
            string zip = Path.Combine(folder, "POEMateAssets.zip");
            ZipFile.CreateFromDirectory(content, zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Update))
                foreach (string name in new[] { "../Escaped.txt", "../SkillTreeAssetsEvil/x.txt" })
                    archive.CreateEntry(name);
        }

        static byte[] Png(int w, int h)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 4].Select((b, i) => (byte)(i == 0 ? 0 : 200)).ToArray());
            var png = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10 };
            void Chunk(string type, byte[] data)
            {
                byte[] body = type.Select(c => (byte)c).Concat(data).ToArray();
                uint crc = ~0u;
                foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1)); }
                png.AddRange(BitConverter.GetBytes(data.Length).Reverse());
                png.AddRange(body);
                png.AddRange(BitConverter.GetBytes(~crc).Reverse());
            }
            Chunk("IHDR", new byte[] { 0, 0, 0, (byte)w, 0, 0, 0, (byte)h, 8, 6, 0, 0, 0 });
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        [Fact]
        public void UpdateFetchesTheNewTreeAndKeepsTheBuild()
        {
            Serve();
            AppHost.Launch();
            var panel = App.UI.Descendants().OfType<AssetsUpdatePanel>().Single();
            Assert.True(Wait(() => panel.IsVisible));
            Assert.Equal(Bundled, panel.FindByName<Label>("CurrentSkillTreeVersion").Text);
            Assert.Equal(Newer, panel.FindByName<Label>("NewSkillTreeVersion").Text);
            foreach (var (list, item) in new[] { ("CharList", 1), ("AscendancyList", 0) })
                AppHost.View<ListView>(list).SelectedItem = ((IEnumerable<object>)AppHost.View<ListView>(list).ItemsSource).ElementAt(item);
            Assert.Equal(1, App.skilltree.ClassIndex);

            panel.FindByName<Button>("UpdateButton").SendClicked();
            Assert.True(panel.FindByName<ActivityIndicator>("UpdatingIndicator").IsRunning);
            Assert.True(Wait(() => !panel.IsVisible));
            Assert.Equal("Brute Strength", App.skilltree.SkillNodes[58833].Name);
            Assert.Equal(2 * 3 * 4, App.UI.GraphViewControl.Textures[0].Length);
            Assert.Equal(1, App.skilltree.ClassIndex);
            Assert.Contains(Newer, File.ReadAllText(Path.Combine(AppHost.Documents, "AssetsVersion.json")));
            Assert.False(File.Exists(Path.Combine(AppHost.Documents, "Escaped.txt")));
            Assert.False(Directory.Exists(Path.Combine(AppHost.Documents, "SkillTreeAssetsEvil")));

            foreach (bool serverUp in new[] { true, false }) // a new process, with the server up, then stopped
            {
                if (!serverUp) server.Stop();
                SkillTreeAssetsVersion.Downloaded = SkillTreeAssetsVersion.Internal;
                AppHost.Launch(AppHost.Home);
                Assert.Equal("Brute Strength", App.skilltree.SkillNodes[58833].Name);
                Assert.True(Wait(() => App.UISwitch.NewSkillTreeVersion == (serverUp ? Newer : "")));
                Assert.False(App.UISwitch.AssetsUpdateAvailable);
            }
        }
    
        [Theory]
        [InlineData(null, 0, true, Bundled, 2100)]
        [InlineData("2.1.5", 2150, true, "2.1.5", 2150)]
        [InlineData(Newer, 2200, false, Newer, 2200)]
        public void CheckOffersAnUpdateOnlyForAnotherVersion(string local, int numeric, bool offered, string current, int downloaded)
        {
            Serve(false);
            string home = Path.Combine(Path.GetTempPath(), "poemate-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            if (local != null) // as an earlier update left it: the version file and the unpacked assets
            {
                Directory.CreateDirectory(Path.Combine(home, "Documents", "SkillTreeAssets"));
                foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets")))
                    File.Copy(f, Path.Combine(home, "Documents", "SkillTreeAssets", Path.GetFileName(f)));
                File.WriteAllText(Path.Combine(home, "Documents", "AssetsVersion.json"), "{\"Version\":\"" + local + "\",\"VersionNumeric\":" + numeric + "}");
            }
            AppHost.Launch(home);
            Assert.True(Wait(() => App.UISwitch.NewSkillTreeVersion == Newer));
            Assert.Equal(offered, App.UISwitch.AssetsUpdateAvailable);
            Assert.Equal(current, App.UISwitch.CurrentSkillTreeVersion);
            Assert.Equal(downloaded, SkillTreeAssetsVersion.Downloaded);
        }

        [Fact]
        public void LaunchWithTheServerStoppedOffersNothing()
        {
            Serve(false);
            server.Stop();
            AppHost.Launch();
            Thread.Sleep(1000);
            Assert.False(App.UISwitch.AssetsUpdateAvailable);
            Assert.Equal("", App.UISwitch.NewSkillTreeVersion);
            Assert.Equal("Allocated Points 2 [0] [0]", AppHost.View<Label>("PointsSpent").Text);
        }

        [Theory]
        [InlineData(2200, true)]
        [InlineData(2100, false)]
        public void OnlyANewerDownloadIsReadInsteadOfTheBundledAssets(int downloaded, bool fromDownload)
        {
            AppHost.Launch();
            string dir = Path.Combine(AppHost.Documents, "SkillTreeAssets");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "FAQ.html"), "downloaded");
            File.WriteAllBytes(Path.Combine(dir, "background.png"), Png(2, 3));
            SkillTreeAssetsVersion.Downloaded = downloaded;
            var gl = ((POEMate.Droid.POEGraphViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(App.UI.GraphViewControl)).GLView;
            Assert.Equal(fromDownload, DependencyService.Get<IAccessAssets>().ReadAsText("FAQ.html") == "downloaded");
            using (var png = gl.GetAssetStream("background.png"))
                Assert.Equal(fromDownload, Android.Graphics.BitmapFactory.DecodeStream(png).Width == 2);
        }
    }
}
