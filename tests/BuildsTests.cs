using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class BuildsTests
    {
        /// <summary>
        /// One temp folder for the whole class. Files written here are served by the local server.
        /// </summary>
        static readonly string PasteFolder = Directory.CreateTempSubdirectory("poemate-pastebin").FullName;
        static readonly LocalServer.Server Pastebin = LocalServer.LocalFileServer.Start(PasteFolder);

        /// <summary>
        /// The paste test writes "PbCode" here and expects a pastebin.com link with that path to
        /// resolve to it, through this variable. It is set in the static constructor so it is in
        /// place before any test pastes.
        /// </summary>
        static BuildsTests() => Environment.SetEnvironmentVariable("POEMATE_PASTEBIN_URL", Pastebin.Url);

        /// <summary>
        /// Layout: four header bytes, class, ascendancy, a zero byte, then each node id as two
        /// big-endian bytes. For example, 2101 becomes 8, 53. Ids above 65535 lose their high bits.
        /// Base64 uses '_' and '-' in place of '/' and '+'.
        /// </summary>
        static string Url(int cls, int asc, params int[] ids)
        {
            var b = new byte[] { 0, 0, 0, 4, (byte)cls, (byte)asc, 0 }.Concat(ids.SelectMany(i => new[] { (byte)(i >> 8), (byte)i }));
            return "https://www.pathofexile.com/passive-skill-tree/" + Convert.ToBase64String(b.ToArray()).Replace("/", "_").Replace("+", "-");
        }

        /// <summary>
        /// Zlib-compresses a minimal build XML holding the tree address, then Base64-encodes it
        /// with the same URL-safe substitution.
        /// </summary>
        static string PobCode(string address)
        {
            var ms = new MemoryStream();
            // leaveOpen keeps ms usable after z is disposed. Disposing z writes the last
            // compressed block, so ms is read only after the using ends.
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                z.Write(Encoding.UTF8.GetBytes($"<PathOfBuilding>\n<Tree>\n<Spec>\n<URL>\n{address}\n</URL>\n</Spec>\n</Tree>\n</PathOfBuilding>\n"));
            return Convert.ToBase64String(ms.ToArray()).Replace("+", "-").Replace("/", "_");
        }

        static Button Button(Element root, string text) => root.Descendants().OfType<Button>().First(b => b.Text == text);
        static SaveLoadPanel Panel => AppHost.View<SaveLoadPanel>("BuildSelectFrame");
        static ListView Rows => Panel.FindByName<ListView>("BuildsList");
        static Cell RowCell(string name) => Rows.Cells.First(c => ((BuildInfo)c.BindingContext).Name == name);
        static BuildInfo Row(string name) => (BuildInfo)RowCell(name).BindingContext;
        /// <summary>
        /// Sorted so assertions do not depend on the order the file system lists entries.
        /// </summary>
        static string[] Files() => Directory.GetFiles(Path.Combine(AppHost.Documents, "Builds")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        static string[] Names() => Rows.Cells.Select(c => ((BuildInfo)c.BindingContext).Name).OrderBy(n => n).ToArray();
        static bool Active(params int[] ids) => ids.All(i => App.skilltree.SkillNodes[i].IsActive);

        static void OpenBuilds()
        {
            var label = AppHost.View<Label>("BuildManagement");
            label.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label);
        }

        // Counts the async void methods (ResetTree) started under it until they end.
        class Pending : SynchronizationContext
        {
            public int Count;
            public override void OperationStarted() => Interlocked.Increment(ref Count);
            public override void OperationCompleted() => Interlocked.Decrement(ref Count);
        }

        static void Paste(string text)
        {
            // Null empties the clipboard instead of holding empty text.
            ActivityHost.Clipboard.PrimaryClip = text == null ? null : Android.Content.ClipData.NewPlainText("t", text);
            var pending = new Pending();
            var context = SynchronizationContext.Current;
            // Only operations started by the click are counted. The previous context is restored
            // straight after.
            SynchronizationContext.SetSynchronizationContext(pending);
            Button(App.UI, "Paste").SendClicked();
            // Pending does not override Post, so continuations go to the thread pool and can
            // finish while this thread sleeps.
            SynchronizationContext.SetSynchronizationContext(context);
            var sw = Stopwatch.StartNew();
            while (pending.Count > 0 && sw.ElapsedMilliseconds < 5000) Thread.Sleep(20);
        }

        [Fact]
        public void SaveTwoBuildsLoadRenameAndDeleteThroughThePanel()
        {
            var activity = AppHost.Launch();
            Paste(Url(1, 1, 2101, 2102, 3101));
            // Set before saving so the load below proves gear life is stored with the build.
            App.UI.Descendants().OfType<LifeTotalsPanel>().First().FindByName<Entry>("GearLife").Text = "55";
            OpenBuilds();
            Button(Panel, "Save").SendClicked();
            Button(App.UI, "Reset").SendClicked();
            Paste(Url(3, 2, 2301, 3801));
            OpenBuilds();
            Button(Panel, "Save").SendClicked();
            // A file name is the image id, an underscore, and the name with spaces as underscores.
            Assert.Equal(new[] { "10_Juggernaut_build.json", "31_Elementalist_build.json" }, Files());
            Assert.Equal(new[] { "Elementalist build", "Juggernaut build" }, Names());

            OpenBuilds();
            Rows.SelectedItem = Row("Juggernaut build");
            // Selecting a row loads the build and closes the panel.
            Assert.False(Panel.IsVisible);
            Assert.Equal((1, "Juggernaut", 55d), (App.skilltree.ClassIndex, App.skilltree.AscendancyClass, App.skilltree.LifeManaESStats.GearLife));
            Assert.True(Active(2101, 2102, 3101) && !Active(2301));

            OpenBuilds();
            var edit = Panel.FindByName<Button>("EditButton");
            // The first click enters edit mode, and the second applies the typed names.
            edit.SendClicked();
            RowCell("Juggernaut build").Descendants().OfType<Entry>().First().Text = "Jugg";
            edit.SendClicked();
            // Renaming also renames the file and keeps the image id prefix.
            Assert.Equal(new[] { "10_Jugg.json", "31_Elementalist_build.json" }, Files());

            Button(Panel, "Save").SendClicked(); // the loaded build again, under its own name
            OpenBuilds();
            edit.SendClicked();
            RowCell("Jugg").Descendants().OfType<Entry>().First().Text = "Juggernaut build";
            edit.SendClicked(); // that name is taken: the build keeps its own
            Assert.Equal(new[] { "10_Jugg.json", "10_Juggernaut_build.json", "31_Elementalist_build.json" }, Files());
            Assert.Equal(new[] { "Elementalist build", "Jugg", "Juggernaut build" }, Names());

            edit.SendClicked();
            var delete = Button(RowCell("Jugg"), "Delete");
            delete.SendClicked();
            // A declined confirmation leaves rows and files unchanged. The dialog's accept button
            // reads "Delete".
            Assert.Equal("Delete", activity.Answer(false).Accept);
            Assert.Equal((3, 3), (Rows.Cells.Count, Files().Length));
            delete.SendClicked();
            activity.Answer(true);
            Assert.Equal(new[] { "10_Juggernaut_build.json", "31_Elementalist_build.json" }, Files());
            Assert.Equal(new[] { "Elementalist build", "Juggernaut build" }, Names());
        }

        [Theory]
        [InlineData("address")]
        [InlineData("pob")]
        [InlineData("pastebin")]
        public void PasteGivesBackTheCopiedClassAscendancyAndNodes(string form)
        {
            AppHost.Launch();
            Paste(Url(6, 3, 2601, 4801));
            Button(App.UI, "Copy").SendClicked();
            var address = ActivityHost.Clipboard.Text;
            // Reset, then another build is pasted, so the checked paste has to replace class,
            // ascendancy and nodes.
            Button(App.UI, "Reset").SendClicked();
            Paste(Url(1, 1, 2101));
            File.WriteAllText(Path.Combine(PasteFolder, "PbCode"), PobCode(address));
            Paste(form == "address" ? address : form == "pob" ? PobCode(address) : "https://pastebin.com/PbCode");
            Assert.Equal((6, "Saboteur"), (App.skilltree.ClassIndex, App.skilltree.AscendancyClass));
            Assert.True(Active(2601, 4801) && !Active(2101));
            // The round trip must reproduce the copied address exactly.
            Assert.Equal(address, App.skilltree.SaveToURL());
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("no build here", true)]
        [InlineData("https://pastebin.com/missing", true)]
        public void PasteOfNoBuildKeepsTheClass(string text, bool keepsNodes)
        {
            AppHost.Launch();
            Paste(Url(1, 1, 2101));
            Paste(text);
            Assert.Equal(1, App.skilltree.ClassIndex);
            Assert.Equal(keepsNodes, Active(2101));
            Assert.Equal("Juggernaut build", App.UISwitch.CurrentBuildName);
        }

        [Fact]
        public void BuildFileNameHoldsImageAndNameAndTheListReadsThemBack()
        {
            Assert.Equal("10_My_Jugg.json", new BuildInfo { ImageId = "10", Name = "My Jugg" }.FileName);
            // A fresh home, so the list holds only the file written here.
            var home = Directory.CreateTempSubdirectory("poemate-tests").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents", "Builds"));
            File.WriteAllText(Path.Combine(home, "Documents", "Builds", "10_My_Jugg.json"), "{}");
            AppHost.Launch(home);
            var row = Row("My Jugg");
            // Image is built from ImageId as "Char" + id + ".png".
            Assert.Equal(("10", "Char10.png", "10_My_Jugg.json"), (row.ImageId, row.Image, row.FileName));
        }

        [Fact]
        public void LegacyBuildListBecomesOneFilePerBuildAtStart()
        {
            var home = Directory.CreateTempSubdirectory("poemate-tests").FullName;
            var legacy = Path.Combine(home, "Documents", "Builds.json");
            Directory.CreateDirectory(Path.GetDirectoryName(legacy));
            // The second entry has no BanditRewards or Manastats, so migration has to cope with
            // missing fields.
            File.WriteAllText(legacy, "[{\"Name\":\"Old Jugg\",\"Image\":\"Char10.png\",\"POEURL\":\"" + Url(1, 1, 2101) +
                "\",\"BanditRewards\":\"100\",\"Manastats\":{\"GearLife\":40}},{\"Name\":\"Witch\",\"Image\":\"Char3.png\",\"POEURL\":\"" + Url(3, 0, 2301) + "\"}]");
            AppHost.Launch(home);
            // The legacy list is removed once each build has its own file.
            Assert.False(File.Exists(legacy));
            Assert.Equal(new[] { "10_Old_Jugg.json", "3_Witch.json" }, Files());
            OpenBuilds();
            Rows.SelectedItem = Row("Old Jugg");
            Assert.Equal(("Juggernaut", "100", 40d), (App.skilltree.AscendancyClass, App.skilltree.BanditRewards, App.skilltree.LifeManaESStats.GearLife));
            Assert.True(Active(2101));
        }

        [Fact]
        public void SleepKeepsTheLastStateForTheNextLaunchAndTheFeatureAlertShowsOnce()
        {
            var activity = AppHost.Launch();
            Paste(Url(1, 1, 2101, 3101));
            AppHost.View<Entry>("SearchEntry").Text = "Life";
            var graph = App.UI.GraphViewControl;
            graph.CTX = 120; graph.CTY = -40; graph.ScaleFactor = 2.5f;
            ActivityHost.Pause(activity);
            ActivityHost.Stop(activity);
            var state = Path.Combine(AppHost.Documents, "LastState.json");
            var older = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(state));
            // With the key gone the alert is due again. The first relaunch shows it and stores the
            // key on stop, so the second must not.
            older.Remove("LastFeatureUpdateAlertForVersion");
            File.WriteAllText(state, older.ToString());

            for (int launch = 0; launch < 2; launch++)
            {
                activity = AppHost.Launch(AppHost.Home);
                Assert.Equal("Juggernaut", App.skilltree.AscendancyClass);
                Assert.True(Active(2101, 3101));
                Assert.Equal((120f, -40f, 2.5f), (App.UI.GraphViewControl.CTX, App.UI.GraphViewControl.CTY, App.UI.GraphViewControl.ScaleFactor));
                Assert.Equal("Life", App.UI.SearchText);
                Assert.Equal(launch == 0 ? new[] { "Feature Update" } : new string[0], activity.PendingAlerts.Select(a => a.Title));
                ActivityHost.Pause(activity);
                ActivityHost.Stop(activity);
            }
        }
    }
}
