/*
 * Backs IClipboard with Android's ClipboardManager, fetched from the current activity or the Forms
 * context on every call. Copy stores null as empty text, and Paste returns an empty string when
 * there is no clip, no item or no text.
 */
using Android.Content;
using POEMate.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Clipboard))]

namespace POEMate.Droid
{
    public class Clipboard : IClipboard
    {
        static Context CurrentContext => MainActivity.Current ?? Xamarin.Forms.Forms.Context;

        static ClipboardManager Manager => (ClipboardManager)CurrentContext.GetSystemService(Context.ClipboardService);

        public void Copy(string text)
        {
            Manager.PrimaryClip = ClipData.NewPlainText("POEMate", text ?? "");
        }

        public string Paste()
        {
            var clip = Manager.PrimaryClip;
            if (clip == null || clip.ItemCount == 0)
            {
                return "";
            }
            return clip.GetItemAt(0).CoerceToText(CurrentContext) ?? "";
        }
    }
}
