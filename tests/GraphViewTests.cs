/*
 * Feeds simulated Android touches to the graph view's renderer and calls SkillTree and view
 * members directly. It checks tap-to-preview and tap-to-commit allocation, deallocation cuts,
 * drag, pinch, search, reset, path finding, level and which nodes can be clicked. Touch turns each
 * call into a MotionEvent on a class-wide clock t that moves 10 ms per event, so the events of a
 * gesture arrive in time order. Tap maps a node's tree position to screen pixels and sends a Down
 * and an Up at that point. GLRecord collects the GL calls made while drawing, and tests read
 * counts and sizes from it after Reset or a launch.
 */
using System.Linq;
using Android.Views;
using OpenTK.Graphics.ES20;
using POEMate.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace POEMate.Tests
{
    public class GraphViewTests
    {
        /// <summary>
        /// t is static and never reset, so it keeps rising across tests. Only its order within a
        /// gesture matters.
        /// </summary>
        static long t;

        static void Touch(MotionEventActions a, float[] xs, float[] ys)
        {
            var r = (POEGraphViewRenderer)Platform.GetRenderer(App.UI.GraphViewControl);
            // Each array holds one entry per pointer: one for a single finger, two during the
            // pinch.
            r.DispatchTouchEvent(MotionEvent.Obtain(0, t += 10, a, xs, ys));
        }

        static void Tap(SkillNode n)
        {
            var v = App.UI.GraphViewControl;
            // Screen = (tree position + offset) / ScaleFactor + half the screen. For example, a
            // node at X 400 with CTX -100 and ScaleFactor 2 lands 150 px right of the screen
            // centre.
            float x = (float)((n.Position.X + v.CTX) / v.ScaleFactor + StaticDimensions.AndroidWidth / 2), y = (float)((n.Position.Y + v.CTY) / v.ScaleFactor + StaticDimensions.AndroidHeight / 2);
            Touch(MotionEventActions.Down, new[] { x }, new[] { y });
            Touch(MotionEventActions.Up, new[] { x }, new[] { y });
        }

        [Fact]
        public void TapsAllocateAndDeallocateDragPinchSearchAndReset()
        {
            AppHost.Launch();
            var tree = App.skilltree;
            var view = App.UI.GraphViewControl;
            var points = AppHost.View<Label>("PointsSpent");
            GLRecord.Reset();
            // A first tap only previews: the path 2001→2002 is marked WillActivate and nothing is
            // active yet. The tooltip shows the tapped node's name.
            Tap(tree.SkillNodes[2002]);
            Assert.True(tree.SkillNodes[2001].WillActivate && tree.SkillNodes[2002].WillActivate && !tree.SkillNodes[2002].IsActive);
            Assert.Equal("Constitution", AppHost.View<NodeTooltipPanel>("SkillInfoTooltip").FindByName<Label>("NodeName").Text);
            Tap(tree.SkillNodes[2002]);
            // A second tap on the same node commits the path. The default build's 2 points plus
            // these 2 give 4, shown as Char Level 5.
            Assert.True(tree.SkillNodes[2001].IsActive && tree.SkillNodes[2002].IsActive);
            Assert.Equal("Allocated Points 4 [0] [0]", points.Text);
            Assert.Equal("Char Level 5", AppHost.View<Label>("CharLevelLabel").Text);
            // The commit redraw is what has to reach glViewport with a positive first value and
            // issue at least one DrawElements.
            Assert.True(GLRecord.DrawElementsCalls > 0 && GLRecord.Viewport[0] > 0);

            Tap(tree.SkillNodes[2001]);
            // Tapping an allocated node previews its removal: dependent 2002 is marked
            // WillDeactivate but stays active until the second tap.
            Assert.True(tree.SkillNodes[2002].WillDeactivate && tree.SkillNodes[2002].IsActive);
            Tap(tree.SkillNodes[2001]);
            Assert.False(tree.SkillNodes[2001].IsActive || tree.SkillNodes[2002].IsActive);
            Assert.Equal("Allocated Points 2 [0] [0]", points.Text);

            // A one-finger drag right and down by (100, 60) leaves both CTX and CTY positive.
            Touch(MotionEventActions.Down, new[] { 900f }, new[] { 500f });
            Touch(MotionEventActions.Move, new[] { 1000f }, new[] { 560f });
            Touch(MotionEventActions.Up, new[] { 1000f }, new[] { 560f });
            Assert.True(view.CTX > 0 && view.CTY > 0);
            Touch(MotionEventActions.Down, new[] { 900f }, new[] { 500f });
            // The second pointer goes down 100 px to the right of the first. Spreading it to 3000
            // over twenty moves is a wide zoom-in.
            Touch(MotionEventActions.Pointer2Down, new[] { 900f, 1000f }, new[] { 500f, 500f });
            for (float x = 1100; x < 3000; x += 100)
            {
                Touch(MotionEventActions.Move, new[] { 900f, x }, new[] { 500f, 500f });
            }
            Touch((MotionEventActions)262, new[] { 900f, 3000f }, new[] { 500f, 500f });
            Touch(MotionEventActions.Up, new[] { 900f }, new[] { 500f });
            // After that spread, ScaleFactor is at DP(0.8) / UIScaleFactor to three decimals.
            Assert.Equal(StaticDimensions.DP(0.8) / StaticDimensions.UIScaleFactor, view.ScaleFactor, 3);

            AppHost.View<Entry>("SearchEntry").Text = "life";
            // A node is marked as searched when its name plus its attributes joined by "|",
            // lower-cased, contain the query.
            Assert.All(tree.SkillNodes.Values.Where(n => n.Attributes != null), n => Assert.Equal((n.Name + string.Join("|", n.Attributes)).ToLower().Contains("life"), n.IsSearchedFor));
            AppHost.View<Entry>("SearchEntry").Text = "li";
            // The two-letter query "li" marks no node at all, although many names contain it.
            Assert.DoesNotContain(tree.SkillNodes.Values, n => n.IsSearchedFor);
            AppHost.View<Entry>("SearchEntry").Text = "life";
            var cancel = App.UI.Descendants().OfType<Label>().First(l => l.Text == "X");
            ((TapGestureRecognizer)cancel.GestureRecognizers[0]).SendTapped(cancel);
            Assert.DoesNotContain(tree.SkillNodes.Values, n => n.IsSearchedFor);

            Tap(tree.SkillNodes[2002]);
            Tap(tree.SkillNodes[2002]);
            App.UI.Descendants().OfType<Button>().First(b => b.Text == "Reset").SendClicked();
            // After Reset only node 1000 is left active among positive ids, and the label returns
            // to 0 points.
            Assert.Equal(new[] { 1000 }, tree.SkillNodes.Values.Where(n => n.IsActive && n.ID > 0).Select(n => n.ID));
            Assert.Equal("Allocated Points 0 [0] [0]", points.Text);
        }
        [Fact]
        public void ANewGLContextGetsTheTexturesAndBuffersAgain()
        {
            AppHost.Launch();
            var textures = GLRecord.TextureSizes.Keys.ToList();
            var buffers = GLRecord.BufferSizes.Keys.ToList();
            // Calling InitGL again and redrawing must create fresh GL objects rather than reuse
            // the ids of the first context.
            App.UI.GraphViewControl.InitGL(); // as the GL view's OnLoad does on each new surface
            App.UI.GraphViewControl.Redraw();
            // Exactly eight texture ids appear that were not there after launch.
            Assert.Equal(8, GLRecord.TextureSizes.Keys.Except(textures).Count());
            Assert.NotEmpty(GLRecord.BufferSizes.Keys.Except(buffers));
        }

        /// <summary>
        /// Returns active positive ids in ascending order, so expected strings can be compared
        /// directly.
        /// </summary>
        static int[] Active(SkillTree tree) => tree.SkillNodes.Values.Where(n => n.IsActive && n.ID > 0).Select(n => n.ID).OrderBy(i => i).ToArray();

        [Theory]
        [InlineData(2002, "1000,2001,2002,35754,58833")]
        [InlineData(2101, "1000,35754,58833")]
        public void ActivateNodeTakesTheShortestPathFromTheTreeOfOwnClass(int id, string active)
        {
            AppHost.Launch();
            App.skilltree.ActivateNode(id, true);
            Assert.Equal(active, string.Join(",", Active(App.skilltree)));
        }

        [Fact]
        public void AnAscendancyTakesEightPointsAtMost()
        {
            AppHost.Launch();
            // Class index 1 is chosen with the Juggernaut ascendancy before a far ascendancy node
            // is requested.
            App.UI.SetSelectedChar(1, "Juggernaut");
            App.skilltree.ActivateNode(3110, true);
            Assert.Equal(8, App.skilltree.AscendancyPointsSpent);
            // The path toward 3110 stops once 8 ascendancy points are spent: 3108 is active, while
            // 3109 and 3110 stay off.
            Assert.True(App.skilltree.SkillNodes[3108].IsActive && !App.skilltree.SkillNodes[3109].IsActive && !App.skilltree.SkillNodes[3110].IsActive);
        }

        [Theory]
        [InlineData(2006, false, "2006,2008")]
        [InlineData(1000, false, "")]
        [InlineData(2006, true, "2006,2008")]
        public void DeactivatingCutsOffTheNodesNoLongerJoinedToTheStart(int id, bool preview, string cut)
        {
            AppHost.Launch();
            var tree = App.skilltree;
            // Builds the chain 2007, 2008, 2005, 2006 so that removing 2006 strands 2008.
            foreach (int n in new[] { 2007, 2008, 2005, 2006 })
            {
                tree.ActivateNode(n, true);
            }
            var before = Active(tree);
            // The second argument commits when true. The preview rows pass false, mark
            // WillDeactivate and leave the active set unchanged.
            tree.DeactivateNode(id, !preview);
            var gone = preview ? tree.SkillNodes.Values.Where(n => n.WillDeactivate).Select(n => n.ID).OrderBy(i => i).ToArray() : before.Except(Active(tree)).ToArray();
            // Removing start node 1000 cuts nothing.
            Assert.Equal(cut, string.Join(",", gone));
            Assert.Equal(preview ? before : Active(tree), Active(tree));
        }

        [Theory]
        [InlineData(29, 1, false, 30)]
        [InlineData(36, 1, false, 30)]
        [InlineData(37, 1, false, 31)]
        [InlineData(38, 0, false, 30)]
        [InlineData(39, 0, false, 31)]
        [InlineData(10, 1, true, 10)]
        public void CharLevelFollowsThePointsSpentAndTheirBonuses(int points, int bandit, bool unleashed, int level)
        {
            AppHost.Launch();
            var tree = App.skilltree;
            tree.BanditNormal = bandit;
            // Marks the first `points` non-start, non-ascendancy nodes active directly, so the
            // totals must be rebuilt by hand afterwards.
            foreach (var n in tree.SkillNodes.Values.Where(n => n.ID > 0 && !n.IsAscendancy && n.StartID < 0))
            {
                n.IsActive = points-- > 0;
            }
            // With node 3007 active, 10 points read as level 10, whereas 29 points with a bandit
            // read as level 30.
            tree.SkillNodes[3007].IsActive = unleashed;
            tree.BuildStatsTotals();
            Assert.Equal(level, tree.CharLevel);
        }

        [Theory]
        [InlineData(58833, "", "", false, false, true)]
        [InlineData(3101, "Juggernaut", "", true, false, true)]
        [InlineData(3101, "Juggernaut", "", false, false, false)]
        [InlineData(3201, "Juggernaut", "", true, false, false)]
        [InlineData(5001, "Juggernaut", "Warlock", false, true, true)]
        [InlineData(5001, "Juggernaut", "Warlock", true, false, false)]
        public void OnlyTheNodesOfAnOpenDiscAreClickable(int id, string asc, string asc2, bool open, bool open2, bool clickable)
        {
            AppHost.Launch();
            var view = App.UI.GraphViewControl;
            view.AscendancyClass = asc;
            view.Ascendancy2Class = asc2;
            view.AscendancyPanelOpen = open;
            view.Ascendancy2PanelOpen = open2;
            Assert.Equal(clickable, view.IsNodeClickable(App.skilltree.SkillNodes[id]));
        }

        [Fact]
        public void TheAscendancyButtonOpensAndClosesTheDisc()
        {
            AppHost.Launch();
            App.UI.SetSelectedChar(1, "Juggernaut");
            var view = App.UI.GraphViewControl;
            view.MoveToChar(1);
            // Tap needs only a Position, so a bare SkillNode at the button's centre aims the tap
            // at the ascendancy button.
            var button = new SkillNode { Position = App.skilltree.AscendancyButtonCenter["Juggernaut"] };
            Tap(button);
            // After the first button tap the disc is closed.
            Assert.False(view.AscendancyPanelOpen);
            Tap(App.skilltree.SkillNodes[3101]);
            // With the disc closed, a tap on its node records no LastTappedNode.
            Assert.Null(App.skilltree.LastTappedNode);
            Tap(button);
            Tap(App.skilltree.SkillNodes[3101]);
            // Once reopened, the same tap previews node 3101.
            Assert.True(view.AscendancyPanelOpen && App.skilltree.SkillNodes[3101].WillActivate);
        }
    }
}
