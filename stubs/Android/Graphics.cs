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

        public int ToArgb() => argb;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static Color Transparent => new Color(0);
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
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

        /// <summary>
        /// Unlike Android, which also accepts other Buffer subclasses such as an IntBuffer, this
        /// stub casts to ByteBuffer, so any other buffer type throws InvalidCastException.
        /// </summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            if (dst.Remaining() < rgba.Length)
            {
                throw new Java.Lang.RuntimeException("Buffer not large enough for pixels");
            }
            ((Java.Nio.ByteBuffer)dst).Put(rgba);
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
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

        /// <summary>
        /// Only stores the color and mode for later reading; no tint is ever applied.
        /// </summary>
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
        /// <summary>
        /// scaleWidth and scaleHeight are ignored here and not kept, while Android's ScaleDrawable
        /// uses them to scale the wrapped drawable by level.
        /// </summary>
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

        public Drawable ProgressDrawable { get; set; }
        public Drawable IndeterminateDrawable { get; set; }
        public ColorStateList ThumbTintList { get; set; }
    }
}
