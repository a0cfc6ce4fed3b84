/*
 * Launches the app and checks the default Scion build on the bundled tree: the main page, the
 * loaded tree, class index 0, two allocated points and the class label. After a pause, it checks
 * that LastState.json exists in the documents folder.
 */
using System.IO;
using POEMate;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsTheDefaultBuildOnTheBundledTree()
        {
            var activity = AppHost.Launch();

            Assert.Same(App.UI, Application.Current.MainPage);
            Assert.True(App.skilltree.IsLoaded);
            Assert.Equal(0, App.skilltree.ClassIndex);
            Assert.Equal("Allocated Points 2 [0] [0]", AppHost.View<Label>("PointsSpent").Text);
            Assert.Equal("Scion", AppHost.View<Label>("SelectedCharText").Text);

            Android.App.ActivityHost.Pause(activity);
            Assert.True(File.Exists(Path.Combine(AppHost.Documents, "LastState.json")));
        }
    }
}
