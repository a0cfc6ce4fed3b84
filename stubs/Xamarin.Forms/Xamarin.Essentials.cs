// Stand-in for Xamarin.Essentials: the device's main display (its density is read), settable by the host (the Android stand-in's ActivityHost shares it).
namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Portrait = 1,
        Landscape
    }

    public enum DisplayRotation
    {
        Rotation0 = 1
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Density = density;
        }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; }
    }
}
