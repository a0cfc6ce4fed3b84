/*
 * Colors Android SeekBar controls with a fixed green (76, 138, 41). The progress drawable becomes
 * a transparent color scaled to its full level with a multiply filter, and the indeterminate
 * drawable and thumb take the same green. Other controls are left alone, and detaching does
 * nothing, so the styling stays.
 */
namespace POEMate.Droid
{
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;
    using Android.Widget;
    using POEMate;
    using POEMate.Droid;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Color = Android.Graphics.Color;

    public class GreenSliderEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (this.Control is SeekBar progressBar)
            {
                progressBar.ProgressDrawable =
                    new ScaleDrawable(new ColorDrawable(Color.Transparent), GravityFlags.Start, 1, 1)
                    {
                        Level = 10000
                    };
                progressBar.ProgressDrawable.SetColorFilter(Color.Rgb(76, 138, 41), PorterDuff.Mode.Multiply);
                progressBar.IndeterminateDrawable?.SetColorFilter(Color.Rgb(76, 138, 41), PorterDuff.Mode.Multiply);
                progressBar.ThumbTintList =
                    Android.Content.Res.ColorStateList.ValueOf(
                        global::Android.Graphics.Color.Rgb(76, 138, 41));
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
