// Stand-in for Android.Graphics, drawables and SeekBar: colors, rectangles, Bitmap/BitmapFactory (PNG decoding handed on to StbImageSharp), Typeface.
using System;
using System.IO;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using StbImageSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b, int a = 255)
        {
            argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Set(left, top, right, bottom);
        }

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public float CenterX() => (Left + Right) / 2;
        public float CenterY() => (Top + Bottom) / 2;
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly byte[] rgba;

        internal Bitmap(int width, int height, byte[] rgba)
        {
            Width = width;
            Height = height;
            this.rgba = rgba;
        }

        public int Width { get; }
        public int Height { get; }
        public int ByteCount => rgba.Length;
        public bool IsRecycled { get; private set; }

        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            if (dst.Remaining() < rgba.Length)
            {
                throw new Java.Lang.RuntimeException("Buffer not large enough for pixels");
            }
            ((Java.Nio.ByteBuffer)dst).Put(rgba);
        }

        public void Recycle() => IsRecycled = true;
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InScaled { get; set; } = true;
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (stream == null)
            {
                return null;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            if (opts != null)
            {
                opts.OutWidth = image.Width;
                opts.OutHeight = image.Height;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            var data = image.Data;
            for (var i = 0; i < data.Length; i += 4)
            {
                var a = data[i + 3];
                if (a != 255)
                {
                    data[i] = (byte)((data[i] * a + 127) / 255);
                    data[i + 1] = (byte)((data[i + 1] * a + 127) / 255);
                    data[i + 2] = (byte)((data[i + 2] * a + 127) / 255);
                }
            }
            return new Bitmap(image.Width, image.Height, data);
        }
    }

    public enum TypefaceStyle
    {
        Normal, Bold, Italic, BoldItalic
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string asset, TypefaceStyle style)
        {
            Asset = asset;
            Style = style;
        }

        public string Asset { get; }
        public TypefaceStyle Style { get; }

        public static Typeface Default { get; } = new Typeface(null, TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface(null, TypefaceStyle.Bold);

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            try
            {
                mgr.Open(path).Dispose();
            }
            catch (Java.IO.IOException)
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface(path, TypefaceStyle.Normal);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Level { get; set; }
        public Color? ColorFilter { get; private set; }
        public PorterDuff.Mode ColorFilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ScaleDrawable : Drawable
    {
        public ScaleDrawable(Drawable drawable, GravityFlags gravity, float scaleWidth, float scaleHeight)
        {
            Drawable = drawable;
            Gravity = gravity;
        }

        public Drawable Drawable { get; }
        public GravityFlags Gravity { get; }
    }
}

namespace Android.Widget
{
    public class SeekBar : View
    {
        public SeekBar(Android.Content.Context context) : base(context)
        {
        }

        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public Drawable ProgressDrawable { get; set; }
        public Drawable IndeterminateDrawable { get; set; }
        public ColorStateList ThumbTintList { get; set; }
    }
}
