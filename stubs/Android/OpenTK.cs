// Stand-in for OpenTK-1.0 on Android: ES 2.0 GL calls (accepted, handles returned, nothing drawn, a small record kept) and AndroidGameView.
using System;
using System.Collections.Generic;
using Android.Content;
using OpenTK.Graphics;

namespace OpenTK.Graphics.ES11
{
    internal static class Placeholder
    {
    }
}

namespace OpenTK.Graphics
{
    public enum GLVersion
    {
        ES1 = 1, ES2 = 2
    }

    public struct ColorFormat
    {
        public ColorFormat(int bpp)
        {
            BitsPerPixel = bpp;
        }

        public int BitsPerPixel { get; }
    }

    public class GraphicsMode
    {
        public GraphicsMode(ColorFormat color, int depth, int stencil, int samples)
        {
            ColorFormat = color;
            Depth = depth;
            Stencil = stencil;
            Samples = samples;
        }

        public ColorFormat ColorFormat { get; }
        public int Depth { get; }
        public int Stencil { get; }
        public int Samples { get; }
    }

    public interface IGraphicsContext : IDisposable
    {
        void MakeCurrent();
        void SwapBuffers();
    }
}

namespace OpenTK.Platform.Android
{
    public class AndroidGraphicsMode : GraphicsMode
    {
        public AndroidGraphicsMode(ColorFormat color, int depth, int stencil, int samples, int buffers, bool stereo)
            : base(color, depth, stencil, samples)
        {
        }
    }

    public class AndroidGameView : global::Android.Views.SurfaceView
    {
        private class GameContext : IGraphicsContext
        {
            public bool IsCurrent { get; private set; }
            public void MakeCurrent() => IsCurrent = true;
            /// <summary>
            /// Only counts the call in GLRecord; no frame is presented.
            /// </summary>
            public void SwapBuffers() => OpenTK.Graphics.ES20.GLRecord.SwapBuffersCalls++;
            public void Dispose() => IsCurrent = false;
        }

        private bool loaded;

        public AndroidGameView(global::Android.Content.Context context) : base(context)
        {
        }

        public GLVersion ContextRenderingApi { get; set; } = GLVersion.ES1;
        public GraphicsMode GraphicsMode { get; set; }
        public IGraphicsContext GraphicsContext { get; private set; }

        public event EventHandler<EventArgs> Load;
        public event EventHandler<EventArgs> Resize;

        protected virtual void CreateFrameBuffer()
        {
            GraphicsContext?.Dispose();
            GraphicsContext = new GameContext();
        }

        protected virtual void OnLoad(EventArgs e) => Load?.Invoke(this, e);

        protected virtual void OnResize(EventArgs e) => Resize?.Invoke(this, e);

        public void MakeCurrent()
        {
            if (GraphicsContext == null)
            {
                throw new InvalidOperationException("No GraphicsContext: CreateFrameBuffer has not run");
            }
            GraphicsContext.MakeCurrent();
        }

        public void SwapBuffers() => GraphicsContext?.SwapBuffers();

        internal void Attach()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            if (Width == 0 || Height == 0)
            {
                Layout(0, 0, global::Android.App.ActivityHost.WidthPixels, global::Android.App.ActivityHost.HeightPixels);
            }
            CreateFrameBuffer();
            OnLoad(EventArgs.Empty);
            OnResize(EventArgs.Empty);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (loaded && GraphicsContext != null)
            {
                OnResize(EventArgs.Empty);
            }
        }
    }
}

namespace OpenTK.Graphics.ES20
{
    public enum All { Triangles = 4, UnsignedShort = 0x1403, Linear = 0x2601, ClampToEdge = 0x812F }

    public enum BufferTarget { ArrayBuffer = 0x8892 }
    public enum BufferUsage { DynamicDraw = 0x88E8 }
    public enum TextureTarget { Texture2D = 0xDE1 }
    public enum TextureUnit { Texture0 = 0x84C0 }
    public enum PixelFormat { Rgba = 0x1908 }
    public enum PixelInternalFormat { Rgba = 0x1908 }
    public enum PixelType { UnsignedByte = 0x1401 }
    public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
    public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }
    [Flags] public enum ClearBufferMask { ColorBufferBit = 0x4000 }
    public enum EnableCap { Blend = 0xBE2 }
    public enum BlendingFactorSrc { SrcAlpha = 0x302 }
    public enum BlendingFactorDest { OneMinusSrcAlpha = 0x303 }
    public enum VertexAttribPointerType { Float = 0x1406 }
    public enum ErrorCode { NoError = 0 }

    public static class GLRecord
    {
        public static int DrawElementsCalls { get; internal set; }
        public static long IndicesDrawn { get; internal set; }
        public static int DrawArraysCalls { get; internal set; }
        public static int ClearCalls { get; internal set; }
        public static int SwapBuffersCalls { get; internal set; }
        public static int[] Viewport { get; internal set; } = new int[4];
        public static Dictionary<int, (int Width, int Height)> TextureSizes { get; } = new Dictionary<int, (int, int)>();
        public static Dictionary<int, long> BufferSizes { get; } = new Dictionary<int, long>();

        public static void Reset()
        {
            DrawElementsCalls = DrawArraysCalls = ClearCalls = SwapBuffersCalls = 0;
            IndicesDrawn = 0;
        }
    }

    public static class GL
    {
        private static int nextHandle;
        private static int activeUnit = (int)TextureUnit.Texture0;
        private static readonly Dictionary<int, int> boundTexture = new Dictionary<int, int>();
        private static readonly Dictionary<BufferTarget, int> boundBuffer = new Dictionary<BufferTarget, int>();
        private static readonly Dictionary<int, Dictionary<string, int>> attribs = new Dictionary<int, Dictionary<string, int>>();
        private static readonly Dictionary<int, Dictionary<string, int>> uniforms = new Dictionary<int, Dictionary<string, int>>();

        private static int Next() => ++nextHandle;

        /// <summary>
        /// Each program hands out locations 0, 1, 2… in the order names are first asked for, with
        /// attributes and uniforms counted apart. For example, asking for "a" then "b" gives 0 then
        /// 1, and asking for "a" again gives 0. A name never gives -1, while real GL returns -1 for
        /// a name that is not active in the linked program.
        /// </summary>
        private static int Location(Dictionary<int, Dictionary<string, int>> table, int program, string name)
        {
            if (!table.TryGetValue(program, out var names))
            {
                table[program] = names = new Dictionary<string, int>();
            }
            if (!names.TryGetValue(name, out var location))
            {
                names[name] = location = names.Count;
            }
            return location;
        }

        /// <summary>
        /// Always reports NoError, while real GL reports errors for invalid calls.
        /// </summary>
        public static ErrorCode GetErrorCode() => ErrorCode.NoError;

        public static void Viewport(int x, int y, int width, int height) => GLRecord.Viewport = new[] { x, y, width, height };
        public static void ClearColor(float red, float green, float blue, float alpha) { }
        public static void Clear(ClearBufferMask mask) => GLRecord.ClearCalls++;
        public static void Enable(EnableCap cap) { }
        public static void BlendFunc(BlendingFactorSrc sfactor, BlendingFactorDest dfactor) { }

        public static int GenBuffer() => Next();
        public static void BindBuffer(BufferTarget target, int buffer) => boundBuffer[target] = buffer;
        public static void BufferData(BufferTarget target, IntPtr size, IntPtr data, BufferUsage usage) => GLRecord.BufferSizes[boundBuffer.GetValueOrDefault(target)] = (long)size;
        public static void BufferSubData(BufferTarget target, IntPtr offset, IntPtr size, IntPtr data) { }

        public static int GenTexture() => Next();
        public static void ActiveTexture(TextureUnit texture) => activeUnit = (int)texture;
        public static void BindTexture(TextureTarget target, int texture) => boundTexture[activeUnit] = texture;
        public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels)
        {
            if (level == 0)
            {
                GLRecord.TextureSizes[boundTexture.GetValueOrDefault(activeUnit)] = (width, height);
            }
        }
        /// <summary>
        /// The pixel array is ignored. Only the size of level 0 is recorded, under the texture
        /// bound to the active unit.
        /// </summary>
        public static void TexImage2D<T>(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, T[] pixels) where T : struct
            => TexImage2D(target, level, internalformat, width, height, border, format, type, IntPtr.Zero);
        public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { }
        public static void DeleteTexture(int texture) => GLRecord.TextureSizes.Remove(texture);

        public static int CreateShader(ShaderType type) => Next();
        public static void ShaderSource(int shader, string source) { }
        public static void CompileShader(int shader) { }
        /// <summary>
        /// Always returns an empty log. CompileShader and LinkProgram accept any source, so shader
        /// errors that a driver would report never appear.
        /// </summary>
        public static string GetShaderInfoLog(int shader) => "";
        public static int CreateProgram() => Next();
        public static void AttachShader(int program, int shader) { }
        public static void LinkProgram(int program) { }
        public static void UseProgram(int program) { }
        public static int GetAttribLocation(int program, string name) => Location(attribs, program, name);
        public static int GetUniformLocation(int program, string name) => Location(uniforms, program, name);

        public static void EnableVertexAttribArray(int index) { }
        public static void VertexAttribPointer(int indx, int size, VertexAttribPointerType type, bool normalized, int stride, IntPtr ptr) { }
        public static void Uniform1(int location, int x) { }
        public static void Uniform4(int location, float x, float y, float z, float w) { }

        /// <summary>
        /// Only counts calls and indices; nothing is drawn and mode and type are ignored.
        /// </summary>
        public static void DrawElements(All mode, int count, All type, IntPtr indices)
        {
            GLRecord.DrawElementsCalls++;
            GLRecord.IndicesDrawn += count;
        }
    }
}
