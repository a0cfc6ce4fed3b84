// Stand-in for NControl: a Xamarin.Forms view drawn through an NGraphics canvas (here nothing is drawn), and NFont.
namespace NControl.Abstractions
{
    public class NControlView : global::Xamarin.Forms.ContentView
    {
        public virtual void Draw(global::NGraphics.ICanvas canvas, global::NGraphics.Rect rect)
        {
        }

        public virtual void Invalidate()
        {
        }
    }
}

namespace Xamarin.Forms.NControl.Abstractions
{
    public class NFont
    {
    }
}
