/*
 * OnCreate records the activity as the static Current before Forms.Init, so the dependency
 * services can reach it. It then copies the display size, density and navigation bar height into
 * StaticDimensions, normalizes them and loads the shared App. Each resume asks the billing service
 * to refresh the supporter-pack price.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;

namespace POEMate.Droid
{
    [Activity(Label = "POEMate", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static Activity Current;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Current = this;
            Forms.Init(this, bundle);

            var metrics = Resources.DisplayMetrics;
            StaticDimensions.AndroidWidth = metrics.WidthPixels;
            StaticDimensions.AndroidHeight = metrics.HeightPixels;
            StaticDimensions.AndroidDPI = (double)metrics.DensityDpi;
            int navBarId = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            // GetIdentifier returns 0 for a resource that does not exist, and then the navigation
            // bar height is left unchanged.
            if (navBarId > 0)
            {
                StaticDimensions.AndroidNavBarHeight = Resources.GetDimensionPixelSize(navBarId);
            }
            StaticDimensions.NormalizeDimensions();

            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            DependencyService.Get<IInAppPurchase>().UpdatePrices();
        }
    }
}
