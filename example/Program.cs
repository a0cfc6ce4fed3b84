// The host's part: launches POEMate's MainActivity through the Android stand-in, as Android does
// (create, start, resume), prints the main page's allocated-points label, then pauses and stops it.
using System;
using System.IO;
using Android.App;
using POEMate;
using POEMate.Droid;
using Xamarin.Forms;

class Program
{
    static void Main()
    {
        string home = Directory.CreateTempSubdirectory("poemate-example-").FullName;
        Directory.CreateDirectory(Path.Combine(home, "Documents")); // Android's Personal folder, which .NET finds under $HOME
        Environment.SetEnvironmentVariable("HOME", home);
        var activity = ActivityHost.Launch<MainActivity>();
        Console.WriteLine(App.UI.FindByName<Label>("PointsSpent").Text);
        ActivityHost.Pause(activity);
        ActivityHost.Stop(activity);
    }
}
