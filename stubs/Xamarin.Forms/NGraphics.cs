// Stand-in for NGraphics: colors, geometry, fonts, pens, brushes, path operations and the canvas interface (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NGraphics
{
    public struct Color
    {
        public double Red, Green, Blue, Alpha;

        public Color(double red, double green, double blue, double alpha = 1.0)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public Color(string hex)
        {
            var h = hex.TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                var e = "";
                foreach (var c in h)
                {
                    e += new string(c, 2);
                }
                h = e;
            }
            int Part(int i) => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
            var a = h.Length == 8 ? Part(0) : 255;
            var o = h.Length == 8 ? 2 : 0;
            Red = Part(o) / 255.0;
            Green = Part(o + 2) / 255.0;
            Blue = Part(o + 4) / 255.0;
            Alpha = a / 255.0;
        }

        public override string ToString() => $"#{(int)(Alpha * 255):X2}{(int)(Red * 255):X2}{(int)(Green * 255):X2}{(int)(Blue * 255):X2}";
    }

    public struct Point
    {
        public double X, Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width, Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct Rect
    {
        public double X, Y, Width, Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public class Font
    {
        public Font(string name, double size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; set; }
        public double Size { get; set; }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Justified
    }

    public class Pen
    {
        public Pen(Color color, double width = 1)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }
        public double Width { get; set; }
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public Point Point;

        public MoveTo(double x, double y) : this(new Point(x, y))
        {
        }

        public MoveTo(Point point)
        {
            Point = point;
        }
    }

    public class LineTo : PathOp
    {
        public Point Point;

        public LineTo(double x, double y) : this(new Point(x, y))
        {
        }

        public LineTo(Point point)
        {
            Point = point;
        }
    }

    public class CurveTo : PathOp
    {
        public Point Control1, Control2, Point;

        public CurveTo(Point control1, Point control2, Point point)
        {
            Control1 = control1;
            Control2 = control2;
            Point = point;
        }
    }

    public class ClosePath : PathOp
    {
    }

    public interface ICanvas
    {
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null);
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
        Size MeasureText(string text, Font font);
    }

    public interface IPlatform
    {
        string Name { get; }
        void LoadCustomFont(string name);
    }

    public static class Platforms
    {
        private class NullPlatform : IPlatform
        {
            public readonly HashSet<string> Fonts = new HashSet<string>();
            public string Name => "Null";
            public void LoadCustomFont(string name) => Fonts.Add(name);
        }

        public static IPlatform Current { get; set; } = new NullPlatform();
    }
}
