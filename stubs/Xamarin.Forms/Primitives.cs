// Stand-in for Xamarin.Forms: value types (Color, Thickness, Rectangle, Point, Size, GridLength, LayoutOptions, Keyboard, Font), enums and their string converters.
using System;
using System.Collections.Generic;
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
        internal static double D(string s) => s.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? -1 : double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        internal static double[] Numbers(string s) => s.Split(',').Select(D).ToArray();
        internal static object Named(Type type, string name)
        {
            var f = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null) return p.GetValue(null);
            throw new FormatException($"Cannot convert \"{name}\" into {type}");
        }
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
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
        public Color(double value) : this(value, value, value, 1) { }
        Color(bool def) { isDefault = def; R = G = B = A = -1; }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color Default => new Color(true);
        public bool IsDefault => isDefault;
        public static Color Accent { get; set; } = FromRgb(0x33, 0xB5, 0xE5);

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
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

        public string ToHex() => IsDefault ? "" : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        public bool Equals(Color o) => isDefault == o.isDefault && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(isDefault, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => IsDefault ? "[Color: Default]" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0), Black = FromUint(0xFF000000), White = FromUint(0xFFFFFFFF),
            Red = FromUint(0xFFFF0000), Green = FromUint(0xFF008000), Blue = FromUint(0xFF0000FF), Yellow = FromUint(0xFFFFFF00),
            Gray = FromUint(0xFF808080), LightGray = FromUint(0xFFD3D3D3), DarkGray = FromUint(0xFFA9A9A9), DimGray = FromUint(0xFF696969),
            Silver = FromUint(0xFFC0C0C0), Orange = FromUint(0xFFFFA500), Purple = FromUint(0xFF800080), Pink = FromUint(0xFFFFC0CB),
            Brown = FromUint(0xFFA52A2A), Navy = FromUint(0xFF000080), Teal = FromUint(0xFF008080), Lime = FromUint(0xFF00FF00),
            Aqua = FromUint(0xFF00FFFF), Cyan = FromUint(0xFF00FFFF), Fuchsia = FromUint(0xFFFF00FF), Magenta = FromUint(0xFFFF00FF),
            Maroon = FromUint(0xFF800000), Olive = FromUint(0xFF808000), Gold = FromUint(0xFFFFD700), Beige = FromUint(0xFFF5F5DC),
            WhiteSmoke = FromUint(0xFFF5F5F5), Gainsboro = FromUint(0xFFDCDCDC), LightGreen = FromUint(0xFF90EE90), DarkGreen = FromUint(0xFF006400),
            LightBlue = FromUint(0xFFADD8E6), DarkBlue = FromUint(0xFF00008B), SkyBlue = FromUint(0xFF87CEEB), SteelBlue = FromUint(0xFF4682B4),
            DarkRed = FromUint(0xFF8B0000), Crimson = FromUint(0xFFDC143C), Tomato = FromUint(0xFFFF6347), Coral = FromUint(0xFFFF7F50),
            OrangeRed = FromUint(0xFFFF4500), Indigo = FromUint(0xFF4B0082), Violet = FromUint(0xFFEE82EE), SlateGray = FromUint(0xFF708090),
            DarkSlateGray = FromUint(0xFF2F4F4F), LightSlateGray = FromUint(0xFF778899), Ivory = FromUint(0xFFFFFFF0), Khaki = FromUint(0xFFF0E68C);
    }

    public sealed class ColorTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            if (value.StartsWith("#")) return Color.FromHex(value);
            if (value.StartsWith("Color.")) value = value.Substring(6);
            if (value.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            return Named(typeof(Color), value);
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsEmpty => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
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

    [TypeConverter(typeof(PointTypeConverter))]
    public struct Point : IEquatable<Point>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public static Point Zero = new Point();
        public Point Offset(double dx, double dy) => new Point(X + dx, Y + dy);
        public double Distance(Point other) => Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2));
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(Point a, Point b) => a.Equals(b);
        public static bool operator !=(Point a, Point b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public sealed class PointTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value) { var n = Numbers(value); return new Point(n[0], n[1]); }
    }

    public struct Size : IEquatable<Size>
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
        public static readonly Size Zero = new Size();
        public bool IsZero => Width == 0 && Height == 0;
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public static bool operator ==(Size a, Size b) => a.Equals(b);
        public static bool operator !=(Size a, Size b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
        public override string ToString() => $"{{Request={Request} Minimum={Minimum}}}";
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public static Rectangle Zero = new Rectangle();
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Point Location => new Point(X, Y);
        public Size Size => new Size(Width, Height);
        public Point Center => new Point(X + Width / 2, Y + Height / 2);
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public bool Contains(Point pt) => pt.X >= X && pt.X < Right && pt.Y >= Y && pt.Y < Bottom;
        public bool Contains(double x, double y) => Contains(new Point(x, y));
        public bool IntersectsWith(Rectangle r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
        public Rectangle Offset(double dx, double dy) => new Rectangle(X + dx, Y + dy, Width, Height);
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    public sealed class RectangleTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            var n = Numbers(value);
            if (n.Length == 2) return new Rectangle(n[0], n[1], -1, -1);
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public static bool operator ==(GridLength a, GridLength b) => a.Equals(b);
        public static bool operator !=(GridLength a, GridLength b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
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
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true), CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true),
            EndAndExpand = new LayoutOptions(LayoutAlignment.End, true), FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
        public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
    }

    public sealed class LayoutOptionsConverter : StringTypeConverter
    {
        protected override object Parse(string value) => Named(typeof(LayoutOptions), value.StartsWith("LayoutOptions.") ? value.Substring(14) : value);
    }

    [Flags]
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = ~0 }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom:" + flags);
        public override string ToString() => name;
    }

    public sealed class KeyboardTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value) => Named(typeof(Keyboard), value.StartsWith("Keyboard.") ? value.Substring(9) : value);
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

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public static Font Default => default(Font);
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font SystemFontOfSize(double size) => new Font { FontSize = size };
        public static Font SystemFontOfSize(NamedSize size) => new Font { NamedSize = size };
    }

    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum MeasureFlags { None, IncludeMargins }
    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }
    public enum WebNavigationResult { Success = 1, Cancel = 2, Timeout = 3, Failure = 4 }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = ~0
    }
}
