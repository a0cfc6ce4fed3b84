// Stand-in for Xamarin.Essentials: the device's main display, settable by the host (the Android stand-in's ActivityHost shares it).
namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public enum DisplayRotation
    {
        Unknown,
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        private static DisplayInfo info = new DisplayInfo(1920, 1080, 2, DisplayOrientation.Landscape, DisplayRotation.Rotation0);

        public static DisplayInfo MainDisplayInfo
        {
            get => info;
            set => info = value;
        }
    }
}
