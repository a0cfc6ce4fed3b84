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
        static long t;

        static void Touch(MotionEventActions a, float[] xs, float[] ys)
        {
            var r = (POEGraphViewRenderer)Platform.GetRenderer(App.UI.GraphViewControl);
            r.DispatchTouchEvent(MotionEvent.Obtain(0, t += 10, a, xs, ys));
        }

        static void Tap(SkillNode n)
        {
            var v = App.UI.GraphViewControl;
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
            Tap(tree.SkillNodes[2002]);
            Assert.True(tree.SkillNodes[2001].WillActivate && tree.SkillNodes[2002].WillActivate && !tree.SkillNodes[2002].IsActive);
            Assert.Equal("Constitution", AppHost.View<NodeTooltipPanel>("SkillInfoTooltip").FindByName<Label>("NodeName").Text);
            Tap(tree.SkillNodes[2002]);
            Assert.True(tree.SkillNodes[2001].IsActive && tree.SkillNodes[2002].IsActive);
            Assert.Equal("Allocated Points 4 [0] [0]", points.Text);
            Assert.Equal("Char Level 5", AppHost.View<Label>("CharLevelLabel").Text);
            Assert.True(GLRecord.DrawElementsCalls > 0 && GLRecord.Viewport[0] > 0);

            Tap(tree.SkillNodes[2001]);
            Assert.True(tree.SkillNodes[2002].WillDeactivate && tree.SkillNodes[2002].IsActive);
            Tap(tree.SkillNodes[2001]);
            Assert.False(tree.SkillNodes[2001].IsActive || tree.SkillNodes[2002].IsActive);
            Assert.Equal("Allocated Points 2 [0] [0]", points.Text);

            Touch(MotionEventActions.Down, new[] { 900f }, new[] { 500f });
            Touch(MotionEventActions.Move, new[] { 1000f }, new[] { 560f });
            Touch(MotionEventActions.Up, new[] { 1000f }, new[] { 560f });
            Assert.True(view.CTX > 0 && view.CTY > 0);
            Touch(MotionEventActions.Down, new[] { 900f }, new[] { 500f });
            Touch((MotionEventActions)261, new[] { 900f, 1000f }, new[] { 500f, 500f });
            for (float x = 1100; x < 3000; x += 100)
            {
                Touch(MotionEventActions.Move, new[] { 900f, x }, new[] { 500f, 500f });
            }
            Touch((MotionEventActions)262, new[] { 900f, 3000f }, new[] { 500f, 500f });
            Touch(MotionEventActions.Up, new[] { 900f }, new[] { 500f });
            Assert.Equal(StaticDimensions.DP(0.8) / StaticDimensions.UIScaleFactor, view.ScaleFactor, 3);

            AppHost.View<Entry>("SearchEntry").Text = "life";
            Assert.Contains(tree.SkillNodes[2002], tree.SkillNodes.Values.Where(n => n.IsSearchedFor));
            Assert.All(tree.SkillNodes.Values.Where(n => n.Attributes != null), n => Assert.Equal((n.Name + string.Join("|", n.Attributes)).ToLower().Contains("life"), n.IsSearchedFor));
            AppHost.View<Entry>("SearchEntry").Text = "li";
            Assert.DoesNotContain(tree.SkillNodes.Values, n => n.IsSearchedFor);
            AppHost.View<Entry>("SearchEntry").Text = "life";
            var cancel = App.UI.Descendants().OfType<Label>().First(l => l.Text == "X");
            ((TapGestureRecognizer)cancel.GestureRecognizers[0]).SendTapped(cancel);
            Assert.DoesNotContain(tree.SkillNodes.Values, n => n.IsSearchedFor);

            Tap(tree.SkillNodes[2002]);
            Tap(tree.SkillNodes[2002]);
            App.UI.Descendants().OfType<Button>().First(b => b.Text == "Reset").SendClicked();
            Assert.Equal(new[] { 1000 }, tree.SkillNodes.Values.Where(n => n.IsActive && n.ID > 0).Select(n => n.ID));
            Assert.Equal("Allocated Points 0 [0] [0]", points.Text);
        }
    }
}
