// Stand-in for NGraphics: colors, points, sizes, rectangles, fonts, pens, brushes, path operations, the canvas interface and the platform's custom fonts (nothing is drawn).
using System.Collections.Generic;

namespace NGraphics
{
    public struct Color
    {
        public Color(double red, double green, double blue, double alpha = 1.0)
        {
        }

        public Color(string hex)
        {
        }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
        }
    }

    public struct Size
    {
        public double Width;
    }

    public struct Rect
    {
        public double Width, Height;
    }

    public class Font
    {
        public Font(string name, double size)
        {
        }
    }

    public class Pen
    {
        public Pen(Color color, double width = 1)
        {
        }
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
        }
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public MoveTo(double x, double y)
        {
        }
    }

    public class LineTo : PathOp
    {
        public LineTo(double x, double y)
        {
        }
    }

    public class CurveTo : PathOp
    {
        public CurveTo(Point control1, Point control2, Point point)
        {
        }
    }

    public class ClosePath : PathOp
    {
    }

    public interface ICanvas
    {
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        Size MeasureText(string text, Font font);
    }

    public interface IPlatform
    {
        void LoadCustomFont(string name);
    }

    public static class Platforms
    {
        private class NullPlatform : IPlatform
        {
            public void LoadCustomFont(string name)
            {
            }
        }

        public static IPlatform Current { get; } = new NullPlatform();
    }
}
