using System;
using System.IO;
using Android.App;
using POEMate;
using POEMate.Droid;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace POEMate.Tests
{
    // Launches the app as Android does, each time in a Personal folder of its own, and reaches its views by name.
    public static class AppHost
    {
        public static string Home;

        public static MainActivity Launch(string home = null)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "poemate-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            return ActivityHost.Launch<MainActivity>();
        }

        public static string Documents => Path.Combine(Home, "Documents");

        public static T View<T>(string name) where T : Element => App.UI.FindByName<T>(name);
    }
}
