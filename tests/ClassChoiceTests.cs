/*
 * Drives class, ascendancy, second-ascendancy and bandit choices, then checks the shared
 * SkillTree's indexes, active nodes and the labels shown. Some choices go through the
 * Xamarin.Forms controls and some through direct SkillTree calls. Each test begins with
 * AppHost.Launch, and every later step reads the tree that launch left in App.skilltree. Choose
 * reproduces the user's order: tap the selected-class label, pick a class in CharList, then pick
 * an ascendancy in AscendancyList. Setting a list's SelectedItem is what runs the app's selection
 * handling.
 */
using System.Linq;
using POEMate;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class ClassChoiceTests
    {
        /// <summary>
        /// Reads App.skilltree again on each access, so after a new launch it sees the tree the app
        /// holds at that point.
        /// </summary>
        static SkillTree T => App.skilltree;

        /// <summary>
        /// Measures the distance as |dx| + |dy| and accepts anything under 0.01. The failure
        /// message prints both points.
        /// </summary>
        static void Near(Point a, Point b) => Assert.True(System.Math.Abs(a.X - b.X) + System.Math.Abs(a.Y - b.Y) < 0.01, a + " " + b);

        /// <summary>
        /// Fires only the view's first gesture recognizer, so that recognizer must be a
        /// TapGestureRecognizer or the cast throws.
        /// </summary>
        static void Tap(View v) => ((TapGestureRecognizer)v.GestureRecognizers[0]).SendTapped(v);

        static void Pick(string list, string text)
        {
            var l = AppHost.View<ListView>(list);
            // First throws when no item has this exact Text, which fails the test at the pick
            // rather than at a later assert.
            l.SelectedItem = l.ItemsSource.Cast<CharListItem>().First(i => i.Text == text);
        }

        static void Choose(string cls, string asc)
        {
            // The tap on the selected-class label comes before the two picks, as a user would do
            // it.
            Tap(AppHost.View<Label>("SelectedCharText"));
            Pick("CharList", cls);
            Pick("AscendancyList", asc);
        }

        [Fact]
        public void ChoosingClassAscendanciesAndBanditThroughTheControls()
        {
            AppHost.Launch();
            // Picking only a class shows the ascendancy frame. Tapping the label again hides it
            // without committing, so ClassIndex stays 0.
            Tap(AppHost.View<Label>("SelectedCharText"));
            Pick("CharList", "Witch");
            Assert.True(AppHost.View<StackLayout>("AscendancySelectFrame").IsVisible);
            Tap(AppHost.View<Label>("SelectedCharText"));
            Assert.False(AppHost.View<StackLayout>("AscendancySelectFrame").IsVisible);
            Assert.Equal(0, T.ClassIndex);

            Choose("Ranger", "Warden");
            // Ranger is class index 2. AscendancyIndex + 1 equals 1, so Warden is at ascendancy
            // index 0.
            Assert.Equal(new[] { 2, 1 }, new[] { T.ClassIndex, T.AscendancyIndex + 1 });
            // The tree keeps this ascendancy under the name Raider, while the label and build name
            // show Warden.
            Assert.Equal("Raider", T.AscendancyClass);
            Assert.True(T.SkillNodes[1002].IsActive && T.SkillNodes[3400].IsActive);
            Assert.Equal("Warden", AppHost.View<Label>("SelectedCharText").Text);
            Assert.Equal("Warden build", App.UISwitch.CurrentBuildName);
            Assert.False(AppHost.View<Frame>("CharSelectFrame").IsVisible);

            Tap(AppHost.View<Label>("SelectedAscendancy2Text"));
            Pick("Ascendancy2List", "Warlock");
            Assert.Equal("Warlock", T.Ascendancy2Class);
            Assert.Equal("Warlock", AppHost.View<Label>("SelectedAscendancy2Text").Text);
            // Second-ascendancy node 5000 is placed at the centre that Ascendancy2Center keeps
            // under the current first ascendancy's tree name.
            Near(T.Ascendancy2Center["Raider"], T.SkillNodes[5000].Position);
            Tap(AppHost.View<Label>("SelectedAscendancy2Text"));
            Pick("Ascendancy2List", "None");
            // Choosing None stores an empty class name, shows None, and leaves start node 5000
            // inactive.
            Assert.Equal(("", "None", false), (T.Ascendancy2Class, AppHost.View<Label>("SelectedAscendancy2Text").Text, T.SkillNodes[5000].IsActive));
            Assert.False(AppHost.View<Frame>("Ascendancy2SelectFrame").IsVisible);

            Choose("Scion", "Ascendant");
            // With Scion/Ascendant, allocating 3002 and then 2202 sets ClassIndex2 to 2. It also
            // brings 2201 in on the path to 2202.
            T.ActivateNode(3002, true);
            T.ActivateNode(2202, true);
            Assert.Equal(2, T.ClassIndex2);
            Assert.True(T.SkillNodes[2201].IsActive && T.SkillNodes[2202].IsActive);

            // The Oak label is found by its text anywhere under App.UI. A first tap sets
            // BanditNormal to 1, and a second tap on the same label clears it back to 0.
            var oak = App.UI.Descendants().OfType<Label>().First(l => l.Text == "Oak");
            Tap(oak);
            Assert.Equal(1, T.BanditNormal);
            Assert.Equal(1, T.StatsTotal["% of Life Regenerated per second"]);
            Tap(oak);
            Assert.Equal(0, T.BanditNormal);
            // Bandit choices live on negative node ids: bandit n activates node -n, as the last
            // test checks.
            Assert.False(T.SkillNodes[-1].IsActive);
        }

        [Theory]
        [InlineData("Ranger", "Warden", 3401, "Ranger", "Deadeye")]
        [InlineData("Scion", "Ascendant", 2201, "Marauder", "Juggernaut")]
        public void ChangingAscendancyDropsTheOldAscendancysNodes(string cls, string asc, int kept, string cls2, string asc2)
        {
            AppHost.Launch();
            Choose(cls, asc);
            T.ActivateNode(3002, true);
            T.ActivateNode(kept, true);
            Assert.True(T.SkillNodes[kept].IsActive);
            Choose(cls2, asc2);
            // asc.Replace turns Warden into Raider, because ascendancy nodes carry the tree's name
            // for it. For Ascendant the string is unchanged.
            Assert.DoesNotContain(T.SkillNodes.Values, n => n.IsActive && n.Ascendancy == asc.Replace("Warden", "Raider"));
            Assert.False(T.SkillNodes[kept].IsActive);
            // Both rows end on a class that is not Scion/Ascendant, and there ClassIndex2 reads 8.
            // PointsSpent drops to 0.
            Assert.Equal(8, T.ClassIndex2);
            Assert.Equal(0, T.PointsSpent);
        }

        [Theory]
        [InlineData("Warlock", "Primalist", 5100)]
        [InlineData("Primalist", "", 0)]
        public void SecondAscendancyReplacesTheOldOne(string first, string second, int start)
        {
            AppHost.Launch();
            Choose("Witch", "Occultist");
            T.Ascendancy2Class = first;
            // Each second ascendancy's start node is one below the node allocated here: 5000 for
            // 5001, and 5100 for 5101. The assert two lines down checks both.
            int old = first == "Warlock" ? 5001 : 5101;
            T.ActivateNode(old, true);
            Assert.True(T.SkillNodes[old].IsActive);
            T.Ascendancy2Class = second;
            Assert.False(T.SkillNodes[old].IsActive || T.SkillNodes[old - 1].IsActive);
            // An empty second ascendancy has no start node, so the row passes 0 and these checks
            // are skipped.
            if (start > 0)
                Assert.True(T.SkillNodes[start].IsActive);
            // Changing the first ascendancy moves the kept second-ascendancy start to the centre
            // keyed by the new first ascendancy.
            Choose("Witch", "Necromancer");
            if (start > 0)
                Near(T.Ascendancy2Center["Necromancer"], T.SkillNodes[start].Position);
        }

        [Theory]
        [InlineData("Path of the Marauder", 1, "Marauder", true)]
        [InlineData("Path of the Shadow", 6, "Marauder", false)]
        public void SecondClassStartIsARootUntilTheAscendantIsLeft(string path, int ci2, string next, bool stays)
        {
            AppHost.Launch();
            Choose("Scion", "Ascendant");
            // Path of the Marauder gives ClassIndex2 1 and Path of the Shadow gives 6. Either way,
            // that class's start node becomes active.
            T.ActivateSecondaryClass(path);
            Assert.Equal(ci2, T.ClassIndex2);
            Assert.True(T.SkillNodes[T.StartNodes[ci2].NodeID].IsActive);
            Choose(next, "Juggernaut");
            Assert.Equal(8, T.ClassIndex2);
            // Leaving Ascendant for Marauder keeps the Marauder start active, since it is now the
            // own class's root. The Shadow start, which was only a second root, goes inactive.
            Assert.Equal(stays, T.SkillNodes[T.StartNodes[ci2].NodeID].IsActive);
            Assert.Equal(stays, T.StartNodes[ci2].IsActive);
        }

        [Theory]
        [InlineData(0, 0, 30)]
        [InlineData(2, -2, 31)]
        public void BanditChoiceSetsItsNodeAndNoneGivesTwoPoints(int bandit, int node, int level)
        {
            AppHost.Launch();
            // Sets IsActive directly on 37 small non-ascendancy nodes with positive ids, bypassing
            // ActivateNode and its path rules.
            foreach (var n in T.SkillNodes.Values.Where(p => p.ID > 0 && p.Size < 4 && !p.IsAscendancy).Take(37))
                n.IsActive = true;
            // Setting 3 before the row's value means the row's setter call follows a change, even
            // when the row's value is 0.
            T.BanditNormal = 3;
            T.BanditNormal = bandit;
            Assert.Equal(37, T.PointsSpent);
            // The same 37 points give level 30 with no bandit and 31 with bandit 2. No bandit is
            // worth two more points.
            Assert.Equal(level, T.CharLevel);
            Assert.Equal(new[] { node == -1, node == -2, node == -3 }, new[] { T.SkillNodes[-1].IsActive, T.SkillNodes[-2].IsActive, T.SkillNodes[-3].IsActive });
        }
    }
}
