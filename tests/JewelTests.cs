/*
 * Tests jewels and mastery effects, both through the node tooltip and through JewelManager calls.
 * It checks how a socketed jewel rewrites the attributes of nodes near it, feeds the stat totals,
 * survives a pause and relaunch, frees nodes in its radius, and is refused past its limit.
 * JewelManager holds jeweled sockets in statics that outlive a launch, so the constructor and
 * Dispose clear them. Tap sends a Down and an Up at a node's screen position. Tip finds a control
 * by name in the SkillInfoTooltip panel, and Pick selects from one of its lists.
 */
using System.Linq;
using Android.Views;
using PoEClasses;
using POEMate.Droid;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class JewelTests : System.IDisposable
    {
        static SkillTree T => App.skilltree;
        /// <summary>
        /// Indexes the current tree's node dictionary, which throws for an id the tree lacks.
        /// </summary>
        static SkillNode N(int id) => App.skilltree.SkillNodes[id];
        /// <summary>
        /// Joins a node's attributes with "|". Rows with several lines expect that separator.
        /// </summary>
        static string Attrs(int id) => string.Join("|", N(id).Attributes);
        static T Tip<T>(string name) where T : Element => AppHost.View<NodeTooltipPanel>("SkillInfoTooltip").FindByName<T>(name);

        // A new process starts with no jewels, but the host's launches share JewelManager's statics: clear them around each test.
        public JewelTests() => JewelManager.JeweledNodes.Clear();
        public void Dispose() => JewelManager.JeweledNodes.Clear();

        static void Tap(int id)
        {
            var g = App.UI.GraphViewControl;
            var r = (POEGraphViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(g);
            var p = N(id).Position;
            // Same tree-to-screen mapping as the graph tests: position plus offset, divided by
            // ScaleFactor, plus half the screen.
            float x = (float)((p.X + g.CTX) / g.ScaleFactor + StaticDimensions.AndroidWidth / 2), y = (float)((p.Y + g.CTY) / g.ScaleFactor + StaticDimensions.AndroidHeight / 2);
            r.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            r.DispatchTouchEvent(MotionEvent.Obtain(0, 50, MotionEventActions.Up, x, y, 0));
        }

        static void Pick<TItem>(string list, System.Func<TItem, bool> which)
        {
            var l = Tip<ListView>(list);
            // Reads Items rather than ItemsSource and takes the first item that matches.
            l.SelectedItem = l.Items.Cast<TItem>().First(which);
        }

        [Fact]
        public void JewelPutInASocketThroughTheTooltipChangesNodesAndTotals()
        {
            var activity = AppHost.Launch();
            // The first tap previews and the second commits the socket. Only then does the tooltip
            // show the jewel list, with Empty selected.
            Tap(2008); Tap(2008);
            Assert.True(N(2008).IsActive && Tip<StackLayout>("ListSubPanel").IsVisible);
            Assert.True(JewelManager.Jewels["Empty"].Selected);
            Pick<Jewel>("JewelsList", j => j.Name == "Brute Force Solution");
            Assert.Equal("+10 to Intelligence", Attrs(58833));
            // Brute Force Solution makes node 58833 give Intelligence instead of Strength.
            // Intelligence totals 20, and no Strength key is left.
            Assert.Equal(20, T.StatsTotal["+ to Intelligence"]);
            Assert.False(T.StatsTotal.ContainsKey("+ to Strength"));
            // Pausing saves state, and the relaunch from AppHost.Home must bring the jewel and its
            // effect back.
            Android.App.ActivityHost.Pause(activity);
            AppHost.Launch(AppHost.Home);
            Assert.Equal("Brute Force Solution", N(2008).ContainJewel.Name);
            Assert.Equal("+10 to Intelligence", Attrs(58833));
        }

        [Theory]
        [InlineData("Brute Force Solution", 2008, "2008", 58833, "+10 to Intelligence", true)]
        [InlineData("Brute Force Solution", 2008, "", 58833, "+10 to Strength", false)]
        [InlineData("Energised Armour", 2604, "2604,2605", 2605, "16% increased Armour", true)]
        [InlineData("Might In All Forms", 2008, "2008,2010", 2010, "+10 to Strength and Intelligence", true)]
        [InlineData("Tempered Might", 2008, "2008,2010", 2008, "+30 to maximum Life", false)]
        [InlineData("Tempered Might", 2008, "2008", 2008, "", false)]
        [InlineData("Static Electricity", 2008, "2008,2009", 2008, "5% increased Lightning Damage", false)]
        [InlineData("Unnatural Instinct", 2008, "2008,2009,2010", 2008, "5% increased maximum Mana|+15 to maximum Energy Shield", false)]
        [InlineData("Unnatural Instinct", 2008, "2008,2009,2010", 2010, "", true)]
        public void UpdateJeweledNodeAppliesEachKindOfJewel(string jewel, int socket, string allocated, int id, string attrs, bool affected)
        {
            AppHost.Launch();
            // Each listed node is activated by setting IsActive directly. An empty string yields
            // one empty piece, which the filter drops.
            foreach (var a in allocated.Split(',').Where(p => p != ""))
                N(int.Parse(a)).IsActive = true;
            // Rows cover the same jewel with the socket allocated and not allocated. Some jewels
            // also change the socket node's own attributes.
            JewelManager.PutJewelIn(N(socket), jewel);
            Assert.Equal(attrs, Attrs(id));
            Assert.Equal(affected, N(id).IsAffectedByJewel(jewel));
        }

        [Theory]
        [InlineData("Intuitive Leap", null, 2010, 1000)]
        [InlineData("Thread of Hope", null, 1000, 2010)]
        [InlineData("Impossible Escape", "Chaos Inoculation", 2004, 2010)]
        public void LeapJewelsFreeOnlyTheNodesInTheirRadius(string jewel, string subName, int inside, int outside)
        {
            AppHost.Launch();
            T.ActivateNode(2008, true);
            // Impossible Escape needs a keystone sub-name. The other two get the "Keystone Not
            // Selected" value.
            JewelManager.Jewels[jewel].SubName = subName ?? "Keystone Not Selected";
            JewelManager.PutJewelIn(N(2008), jewel);
            // Passes both the inner and the outer radius. Thread of Hope's ring includes 1000 but
            // not the near node 2010, the reverse of Intuitive Leap.
            var nodes = JewelManager.NodesInRadius(N(2008), (int)N(2008).ContainJewel.Radius, (int)N(2008).ContainJewel.Radius2);
            Assert.Contains(N(inside), nodes);
            Assert.DoesNotContain(N(outside), nodes);
            Assert.True(N(inside).IsFreeNode());
            Assert.False(N(outside).IsFreeNode());
            // Nodes count as free only while the socket holding the jewel is active.
            N(2008).IsActive = false;
            Assert.False(N(inside).IsFreeNode());
            JewelManager.PutJewelIn(N(2008), "Empty");
        }

        [Theory]
        [InlineData("Brute Force Solution", 58833, "+10 to Strength", true)]
        [InlineData("Intuitive Leap", 2010, "+10 to Strength and Intelligence", false)]
        public void EmptyRestoresTheNodesAndDropsLeapAllocations(string jewel, int id, string attrs, bool active)
        {
            AppHost.Launch();
            T.ActivateNode(2008, true);
            JewelManager.PutJewelIn(N(2008), jewel);
            // Putting the same jewel in twice must leave a single jewel in place, not a second
            // record.
            JewelManager.PutJewelIn(N(2008), jewel);
            // With Intuitive Leap socketed, 2010 can be allocated through the jewel's radius.
            T.ActivateNode(2010, true);
            Assert.True(N(id).IsActive && N(id).AffectedByJewelNodes.Contains(N(2008)));
            JewelManager.PutJewelIn(N(2008), "Empty");
            Assert.Equal(attrs, Attrs(id));
            // Emptying the socket restores 58833's Strength text. It also drops 2010, which was
            // held only by the leap.
            Assert.Equal(active, N(id).IsActive);
            Assert.Empty(N(id).AffectedByJewelNodes);
            Assert.Empty(JewelManager.JeweledNodes);
        }

        [Fact]
        public void AJewelAtItsLimitIsRefusedInASecondSocket()
        {
            AppHost.Launch();
            Tap(2008);
            Pick<Jewel>("JewelsList", j => j.Name == "Impossible Escape");
            // Choosing Impossible Escape opens a second list for its keystone.
            Assert.True(Tip<StackLayout>("SubNameSubPanel").IsVisible);
            Pick<Jewel>("SubNameList", j => j.Description == "Chaos Inoculation");
            Assert.Equal("Chaos Inoculation", N(2008).ContainJewel.SubName);
            Tap(2204);
            Pick<Jewel>("JewelsList", j => j.Name == "Impossible Escape");
            // The second socket refuses another Impossible Escape and keeps its plain name.
            Assert.Equal("Jewel Socket", N(2204).Name);
            Pick<Jewel>("JewelsList", j => j.Name == "Fireborn");
            Tap(2008);
            Pick<Jewel>("JewelsList", j => j.Name == "Fireborn");
            // Fireborn is accepted in two sockets at once.
            Assert.Equal(2, JewelManager.JeweledNodes.Count(p => p.Name == "Fireborn"));
        }

        [Fact]
        public void AMasteryEffectIsTakenOnceAndClearedOnDeallocation()
        {
            AppHost.Launch();
            // Allocating 2002 first is what makes mastery 2003 reachable.
            T.ActivateNode(2002, true);
            Tap(2003);
            Pick<MasteryEffect>("MasteryEffectsList", e => e.effect == 101);
            Assert.True(N(2003).IsActive);
            // Taking effect 101 on 2003 allocates it, and maximum Life totals 80.
            Assert.Equal(80, T.StatsTotal["+ to maximum Life"]);
            Tap(2103);
            Pick<MasteryEffect>("MasteryEffectsList", e => e.effect == 101);
            // A second mastery cannot take effect 101 while 2003 holds it, so 2103's
            // ActiveMasteryEffect stays 0.
            Assert.Equal(0, N(2103).ActiveMasteryEffect);
            // The first tap previews and the second removes 2003. The effect is cleared, and Life
            // drops to 30.
            Tap(2003); Tap(2003);
            Assert.False(N(2003).IsActive);
            Assert.Equal(0, N(2003).ActiveMasteryEffect);
            Assert.Equal(30, T.StatsTotal["+ to maximum Life"]);
        }
    }
}
