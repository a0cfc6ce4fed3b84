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
        static readonly string PasteFolder = Directory.CreateTempSubdirectory("poemate-pastebin").FullName;
        static readonly LocalServer.Server Pastebin = LocalServer.LocalFileServer.Start(PasteFolder);

        static BuildsTests() => Environment.SetEnvironmentVariable("POEMATE_PASTEBIN_URL", Pastebin.Url);

        static string Url(int cls, int asc, params int[] ids)
        {
            var b = new byte[] { 0, 0, 0, 4, (byte)cls, (byte)asc, 0 }.Concat(ids.SelectMany(i => new[] { (byte)(i >> 8), (byte)i }));
            return "https://www.pathofexile.com/passive-skill-tree/" + Convert.ToBase64String(b.ToArray()).Replace("/", "_").Replace("+", "-");
        }

        static string PobCode(string address)
        {
            var ms = new MemoryStream();
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                z.Write(Encoding.UTF8.GetBytes($"<PathOfBuilding>\n<Tree>\n<Spec>\n<URL>\n{address}\n</URL>\n</Spec>\n</Tree>\n</PathOfBuilding>\n"));
            return Convert.ToBase64String(ms.ToArray()).Replace("+", "-").Replace("/", "_");
        }

        static Button Button(Element root, string text) => root.Descendants().OfType<Button>().First(b => b.Text == text);
        static SaveLoadPanel Panel => AppHost.View<SaveLoadPanel>("BuildSelectFrame");
        static ListView Rows => Panel.FindByName<ListView>("BuildsList");
        static BuildInfo Row(string name) => Rows.Cells.Select(c => (BuildInfo)c.BindingContext).First(b => b.Name == name);
        static string[] Files() => Directory.GetFiles(Path.Combine(AppHost.Documents, "Builds")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        static bool Active(params int[] ids) => ids.All(i => App.skilltree.SkillNodes[i].IsActive);

        static void OpenBuilds()
        {
            var label = AppHost.View<Label>("BuildManagement");
            label.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label);
        }

        static void Paste(string text)
        {
            ActivityHost.Clipboard.PrimaryClip = text == null ? null : Android.Content.ClipData.NewPlainText("t", text);
            App.UISwitch.CurrentBuildName = "";
            Button(App.UI, "Paste").SendClicked();
            var sw = Stopwatch.StartNew();
            while (App.UISwitch.CurrentBuildName == "" && sw.ElapsedMilliseconds < 5000) Thread.Sleep(20);
        }

        [Fact]
        public void SaveTwoBuildsLoadRenameAndDeleteThroughThePanel()
        {
            var activity = AppHost.Launch();
            Paste(Url(1, 1, 2101, 2102, 3101));
            App.UI.Descendants().OfType<LifeTotalsPanel>().First().FindByName<Entry>("GearLife").Text = "55";
            OpenBuilds();
            Button(Panel, "Save").SendClicked();
            Button(App.UI, "Reset").SendClicked();
            Paste(Url(3, 2, 2301, 3801));
            OpenBuilds();
            Button(Panel, "Save").SendClicked();
            Assert.Equal(new[] { "10_Juggernaut_build.json", "31_Elementalist_build.json" }, Files());

            OpenBuilds();
            Rows.SelectedItem = Row("Juggernaut build");
            Assert.False(Panel.IsVisible);
            Assert.Equal(1, App.skilltree.ClassIndex);
            Assert.Equal("Juggernaut", App.skilltree.AscendancyClass);
            Assert.True(Active(2101, 2102, 3101));
            Assert.False(Active(2301));
            Assert.Equal(55, App.skilltree.LifeManaESStats.GearLife);

            OpenBuilds();
            var edit = Panel.FindByName<Button>("EditButton");
            edit.SendClicked();
            var cell = Rows.Cells.First(c => c.BindingContext == Row("Juggernaut build"));
            cell.Descendants().OfType<Entry>().First().Text = "Jugg";
            edit.SendClicked();
            Assert.Equal(new[] { "10_Jugg.json", "31_Elementalist_build.json" }, Files());

            edit.SendClicked();
            var delete = Button(Rows.Cells.First(c => c.BindingContext == Row("Jugg")), "Delete");
            delete.SendClicked();
            Assert.Equal("Delete", activity.Answer(false).Accept);
            Assert.Equal(2, Rows.Cells.Count);
            delete.SendClicked();
            activity.Answer(true);
            Assert.Equal(new[] { "31_Elementalist_build.json" }, Files());
            Assert.Equal("Elementalist build", Assert.Single(Rows.Cells).BindingContext is BuildInfo b ? b.Name : null);
        }
    }
}
