// Stand-in for NGraphics: colors, points, sizes, rectangles, fonts, pens, brushes, path operations, the canvas interface and the platform's custom fonts;
// nothing is drawn: RecordingCanvas keeps the texts and paths drawn on it, and measures a text as half the font's size a character.
using System.Collections.Generic;

namespace NGraphics
{
    /// <summary>
    /// Both constructors ignore their arguments, so every Color made here is the same default
    /// value. NGraphics keeps the components it is given.
    /// </summary>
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
        /// <summary>
        /// The coordinates are dropped here, while an NGraphics Point keeps its X and Y.
        /// </summary>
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
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X, Y, Width, Height;
    }

    public class Font
    {
        /// <summary>
        /// Only the size is kept here. The name is dropped, while an NGraphics Font keeps its name.
        /// </summary>
        public Font(string name, double size)
        {
            Size = size;
        }

        public double Size { get; }
    }

    public enum TextAlignment
    {
        Left,
        Center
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
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
    }

    public class RecordingCanvas : ICanvas
    {
        public List<(string Text, Rect Frame)> Texts { get; } = new List<(string Text, Rect Frame)>();
        public List<PathOp[]> Paths { get; } = new List<PathOp[]>();

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null) => Paths.Add(System.Linq.Enumerable.ToArray(ops));

        public Size MeasureText(string text, Font font) => new Size { Width = text.Length * font.Size / 2 };

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null) => Texts.Add((text, frame));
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
