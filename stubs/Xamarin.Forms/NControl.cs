// Stand-in for NControl: a Xamarin.Forms view drawn through an NGraphics canvas. Invalidate draws the view, sized by its
// requests in device pixels, on a RecordingCanvas kept in Drawn.
namespace NControl.Abstractions
{
    public class NControlView : global::Xamarin.Forms.ContentView
    {
        public virtual void Draw(global::NGraphics.ICanvas canvas, global::NGraphics.Rect rect)
        {
        }

        public global::NGraphics.RecordingCanvas Drawn { get; private set; }

        public virtual void Invalidate()
        {
            double density = global::Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            var canvas = new global::NGraphics.RecordingCanvas();
            Draw(canvas, new global::NGraphics.Rect(0, 0, WidthRequest * density, HeightRequest * density));
            Drawn = canvas;
        }
    }
}
