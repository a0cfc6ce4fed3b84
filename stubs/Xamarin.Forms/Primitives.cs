// Stand-in for Xamarin.Forms: value types (Color, Thickness, Rectangle, Point, Size, GridLength, LayoutOptions, Keyboard, Font), enums and their string converters.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class StringTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? Parse(s.Trim()) : base.ConvertFrom(context, culture, value);
        protected abstract object Parse(string value);
        /// <summary>
        /// Here AutoSize becomes -1 wherever a number is read, so Thickness and GridLength text
        /// accept it too. Xamarin.Forms takes AutoSize only for a rectangle's width and height.
        /// </summary>
        internal static double D(string s) => s.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? -1 : double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        internal static double[] Numbers(string s) => s.Split(',').Select(D).ToArray();
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color
    {
        readonly bool isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            isDefault = false;
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        Color(bool def) { isDefault = def; R = G = B = A = -1; }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color Default => new Color(true);
        public bool IsDefault => isDefault;

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromUint(uint argb) => FromRgba((int)(argb >> 16 & 0xff), (int)(argb >> 8 & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return Default;
            if (hex.Length == 6) return FromUint(0xFF000000 | v);
            if (hex.Length == 8) return FromUint(v);
            return Default;
        }

        public override bool Equals(object obj) => obj is Color o && isDefault == o.isDefault && R == o.R && G == o.G && B == o.B && A == o.A;
        public override int GetHashCode() => HashCode.Combine(isDefault, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0), Black = FromUint(0xFF000000), Green = FromUint(0xFF008000);
    }

    public sealed class ColorTypeConverter : StringTypeConverter
    {
        /// <summary>
        /// Only hex text is read here, so a name such as Red comes back as Color.Default.
        /// Xamarin.Forms converts color names, and it throws on text it cannot read.
        /// </summary>
        protected override object Parse(string value) => Color.FromHex(value);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public sealed class ThicknessTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            var n = Numbers(value);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw new FormatException($"Cannot convert \"{value}\" into Thickness");
            }
        }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);
        public override bool Equals(object obj) => obj is Point p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
        public static readonly Size Zero = new Size();
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request) { Request = request; Minimum = request; }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public bool Contains(Point pt) => pt.X >= X && pt.X < Right && pt.Y >= Y && pt.Y < Bottom;
        public bool Contains(double x, double y) => Contains(new Point(x, y));
    }

    public sealed class RectangleTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            var n = Numbers(value);
            if (n.Length == 2) return new Rectangle(n[0], n[1], -1, -1);
            // With one or three numbers, the indexing here throws IndexOutOfRangeException.
            // Xamarin.Forms rejects such text with its own conversion error.
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public sealed class GridLengthTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value.Equals("star", StringComparison.OrdinalIgnoreCase) || value == "*") return GridLength.Star;
            if (value.EndsWith("*")) return new GridLength(D(value.TrimEnd('*')), GridUnitType.Star);
            return new GridLength(D(value));
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public sealed class LayoutOptionsConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            string name = value.StartsWith("LayoutOptions.") ? value.Substring(14) : value;
            // The name is looked up among this struct's static fields. So StartAndExpand,
            // CenterAndExpand and EndAndExpand, which Xamarin.Forms converts, throw here.
            return typeof(LayoutOptions).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null)
                ?? throw new FormatException($"Cannot convert \"{name}\" into {typeof(LayoutOptions)}");
        }
    }

    public class Keyboard
    {
        /// <summary>
        /// No keyboard can be made or obtained here. Xamarin.Forms offers Keyboard.Default, Email,
        /// Numeric and others.
        /// </summary>
        Keyboard() { }
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public sealed class FontSizeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), value, true), typeof(Label));
        }
    }

    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = ~0
    }
}
