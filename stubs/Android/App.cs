// Stand-in for Mono.Android's app model: Context, Resources, assets, clipboard, settings, Log, Activity and the host that drives its lifecycle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4, Keyboard = 16, KeyboardHidden = 32, Orientation = 128, ScreenLayout = 256, UiMode = 512,
        ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6,
        SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, UserLandscape = 11, UserPortrait = 12,
        FullUser = 13, Locked = 14
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Low = 120, Medium = 160, Default = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        internal static DisplayMetrics Current() => new DisplayMetrics
        {
            WidthPixels = Android.App.ActivityHost.WidthPixels, HeightPixels = Android.App.ActivityHost.HeightPixels,
            Density = Android.App.ActivityHost.Density, ScaledDensity = Android.App.ActivityHost.Density,
            DensityDpi = (DisplayMetricsDensity)Android.App.ActivityHost.DensityDpi,
            Xdpi = Android.App.ActivityHost.DensityDpi, Ydpi = Android.App.ActivityHost.DensityDpi
        };
    }

    public enum LogPriority
    {
        Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7
    }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            // Writes to System.Diagnostics.Trace instead of to the Android log, and returns the
            // message length where Android returns the bytes written.
            System.Diagnostics.Trace.WriteLine($"{priority.ToString()[0]}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }

        private static string F(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        public static int Verbose(string tag, string format, params object[] args) => WriteLine(LogPriority.Verbose, tag, F(format, args));
        public static int Warn(string tag, string format, params object[] args) => WriteLine(LogPriority.Warn, tag, F(format, args));
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            // Reads from an Assets folder beside the program instead of from the app package.
            var path = Path.Combine(Root, fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        private const int NavigationBarHeightId = 0x01050041;
        private static readonly AssetManager assets = new AssetManager();

        public static Resources System { get; } = new Resources();

        public AssetManager Assets => assets;

        /// <summary>
        /// Built anew from ActivityHost's settings on each read, not from a real screen.
        /// </summary>
        public DisplayMetrics DisplayMetrics => DisplayMetrics.Current();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Knows only navigation_bar_height in the android package; any other name gives 0,
            // where Android returns the ID of any resource that exists.
            return name == "navigation_bar_height" && defType == "dimen" && defPackage == "android" ? NavigationBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id != NavigationBarHeightId)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            // Returns the host's configurable height, not a device resource value.
            return Android.App.ActivityHost.NavigationBarHeight;
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color.ToArgb();
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
    }

    public class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        private static readonly ContentResolver resolver = new ContentResolver();

        public virtual Resources Resources => Resources.System;

        public virtual AssetManager Assets => Resources.Assets;

        public virtual ContentResolver ContentResolver => resolver;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ClipboardService: return Android.App.ActivityHost.Clipboard;
                // Every service but the clipboard gives null here, while Android returns its other
                // system services.
                default: return null;
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ClipData : Java.Lang.Object
    {
        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }

            /// <summary>
            /// Returns only the item's text and ignores the context; Android also turns URI and
            /// intent items into text.
            /// </summary>
            public string CoerceToText(Context context) => Text ?? "";
        }

        private readonly List<Item> items = new List<Item>();

        public ClipData(string label, Item item)
        {
            Label = label;
            items.Add(item);
        }

        public string Label { get; }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index) => items[index];

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new Item(text));
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }

        public string Text
        {
            get => PrimaryClip != null && PrimaryClip.ItemCount > 0 ? PrimaryClip.GetItemAt(0).Text : null;
            set => PrimaryClip = ClipData.NewPlainText("text", value);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                // Ignores the resolver and answers android_id from ActivityHost.DeviceId; other
                // names give null, unlike Android, which reads the device setting.
                return name == AndroidId ? Android.App.ActivityHost.DeviceId : null;
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public enum ActivityState
    {
        Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed
    }

    public class Activity : ContextWrapper
    {
        public ActivityState State { get; internal set; }

        /// <summary>
        /// Runs the action at once on the calling thread; Android does that only on the UI thread
        /// and otherwise queues it there.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }
    }

    public static class ActivityHost
    {
        private static int width = 1920, height = 1080, dpi = 320;
        private static float density = 2;

        public static Activity Current { get; private set; }
        public static ClipboardManager Clipboard { get; } = new ClipboardManager();
        public static string DeviceId { get; set; } = "5e3c0f9a7d21b846";
        public static int NavigationBarHeight { get; set; } = 96;

        public static int WidthPixels
        {
            get => width;
            set { width = value; SyncDisplay(); }
        }

        public static int HeightPixels
        {
            get => height;
            set { height = value; SyncDisplay(); }
        }

        public static float Density
        {
            get => density;
            set { density = value; SyncDisplay(); }
        }

        public static int DensityDpi
        {
            get => dpi;
            set { dpi = value; SyncDisplay(); }
        }

        private static void SyncDisplay()
        {
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfo = new Xamarin.Essentials.DisplayInfo(width, height, density,
                width >= height ? Xamarin.Essentials.DisplayOrientation.Landscape : Xamarin.Essentials.DisplayOrientation.Portrait,
                Xamarin.Essentials.DisplayRotation.Rotation0);
        }

        public static T Launch<T>() where T : Activity, new()
        {
            SyncDisplay();
            var activity = new T();
            Current = activity;
            activity.OnCreate(null);
            activity.State = ActivityState.Created;
            activity.OnStart();
            activity.State = ActivityState.Started;
            activity.OnResume();
            activity.State = ActivityState.Resumed;
            return activity;
        }

        public static void Pause(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
            {
                activity.OnPause();
                activity.State = ActivityState.Paused;
            }
        }

        public static void Resume(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.OnRestart();
                activity.OnStart();
                activity.State = ActivityState.Started;
            }
            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
            {
                activity.OnResume();
                activity.State = ActivityState.Resumed;
            }
            Current = activity;
        }

        public static void Stop(Activity activity)
        {
            Pause(activity);
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started)
            {
                activity.OnStop();
                activity.State = ActivityState.Stopped;
            }
        }

        public static void Destroy(Activity activity)
        {
            Stop(activity);
            activity.OnDestroy();
            activity.State = ActivityState.Destroyed;
            if (Current == activity)
            {
                Current = null;
            }
        }

    }
}
