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
        ES1 = 1, ES2 = 2, ES3 = 3
    }

    public struct ColorFormat
    {
        public ColorFormat(int bpp)
        {
            BitsPerPixel = bpp;
        }

        public ColorFormat(int red, int green, int blue, int alpha)
        {
            BitsPerPixel = red + green + blue + alpha;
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
        bool IsCurrent { get; }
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
        public System.Drawing.Size Size => new System.Drawing.Size(Width, Height);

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

        public void Run()
        {
        }

        public void Run(double updatesPerSecond)
        {
        }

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
    public enum All
    {
        NoError = 0, Zero = 0, Points = 0, One = 1, Lines = 1, LineLoop = 2, LineStrip = 3, Triangles = 4, TriangleStrip = 5, TriangleFan = 6,
        DepthBufferBit = 0x100, SrcAlpha = 0x302, OneMinusSrcAlpha = 0x303, CullFace = 0xB44, DepthTest = 0xB71, Blend = 0xBE2,
        ScissorTest = 0xC11, Texture2D = 0xDE1, UnsignedByte = 0x1401, UnsignedShort = 0x1403, UnsignedInt = 0x1405, Float = 0x1406,
        Alpha = 0x1906, Rgb = 0x1907, Rgba = 0x1908, Nearest = 0x2600, Linear = 0x2601, TextureMagFilter = 0x2800,
        TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803, Repeat = 0x2901, ColorBufferBit = 0x4000,
        ClampToEdge = 0x812F, Texture0 = 0x84C0, StreamDraw = 0x88E0, StaticDraw = 0x88E4, DynamicDraw = 0x88E8,
        ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893, FragmentShader = 0x8B30, VertexShader = 0x8B31,
        CompileStatus = 0x8B81, LinkStatus = 0x8B82, InfoLogLength = 0x8B84
    }

    public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
    public enum BufferUsage { StreamDraw = 0x88E0, StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }
    public enum TextureTarget { Texture2D = 0xDE1 }
    public enum TextureUnit { Texture0 = 0x84C0, Texture1, Texture2, Texture3, Texture4, Texture5, Texture6, Texture7 }
    public enum PixelFormat { Alpha = 0x1906, Rgb = 0x1907, Rgba = 0x1908, Luminance = 0x1909, LuminanceAlpha = 0x190A }
    public enum PixelInternalFormat { Alpha = 0x1906, Rgb = 0x1907, Rgba = 0x1908, Luminance = 0x1909, LuminanceAlpha = 0x190A }
    public enum PixelType { UnsignedByte = 0x1401, UnsignedShort4444 = 0x8033, UnsignedShort5551 = 0x8034, UnsignedShort565 = 0x8363 }
    public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
    public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }
    [Flags] public enum ClearBufferMask { DepthBufferBit = 0x100, StencilBufferBit = 0x400, ColorBufferBit = 0x4000 }
    public enum EnableCap { CullFace = 0xB44, DepthTest = 0xB71, Blend = 0xBE2, ScissorTest = 0xC11, Texture2D = 0xDE1 }
    public enum BlendingFactorSrc { Zero = 0, One = 1, SrcColor = 0x300, OneMinusSrcColor = 0x301, SrcAlpha = 0x302, OneMinusSrcAlpha = 0x303, DstAlpha = 0x304, OneMinusDstAlpha = 0x305 }
    public enum BlendingFactorDest { Zero = 0, One = 1, SrcColor = 0x300, OneMinusSrcColor = 0x301, SrcAlpha = 0x302, OneMinusSrcAlpha = 0x303, DstAlpha = 0x304, OneMinusDstAlpha = 0x305 }
    public enum BeginMode { Points, Lines, LineLoop, LineStrip, Triangles, TriangleStrip, TriangleFan }
    public enum PrimitiveType { Points, Lines, LineLoop, LineStrip, Triangles, TriangleStrip, TriangleFan }
    public enum VertexAttribPointerType { Byte = 0x1400, UnsignedByte = 0x1401, Short = 0x1402, UnsignedShort = 0x1403, Float = 0x1406, Fixed = 0x140C }
    public enum DrawElementsType { UnsignedByte = 0x1401, UnsignedShort = 0x1403 }
    public enum ErrorCode { NoError = 0, InvalidEnum = 0x500, InvalidValue = 0x501, InvalidOperation = 0x502, OutOfMemory = 0x505 }
    public enum ShaderParameter { ShaderType = 0x8B4F, CompileStatus = 0x8B81, InfoLogLength = 0x8B84, ShaderSourceLength = 0x8B88 }
    public enum ProgramParameter { LinkStatus = 0x8B82, InfoLogLength = 0x8B84, ActiveUniforms = 0x8B86, ActiveAttributes = 0x8B89 }
    public enum GetProgramParameterName { LinkStatus = 0x8B82, InfoLogLength = 0x8B84, ActiveUniforms = 0x8B86, ActiveAttributes = 0x8B89 }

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

        public static ErrorCode GetErrorCode() => ErrorCode.NoError;
        public static ErrorCode GetError() => ErrorCode.NoError;

        public static void Viewport(int x, int y, int width, int height) => GLRecord.Viewport = new[] { x, y, width, height };
        public static void ClearColor(float red, float green, float blue, float alpha) { }
        public static void Clear(ClearBufferMask mask) => GLRecord.ClearCalls++;
        public static void Enable(EnableCap cap) { }
        public static void Disable(EnableCap cap) { }
        public static void BlendFunc(BlendingFactorSrc sfactor, BlendingFactorDest dfactor) { }
        public static void LineWidth(float width) { }
        public static void Scissor(int x, int y, int width, int height) { }
        public static void Flush() { }
        public static void Finish() { }

        public static int GenBuffer() => Next();
        public static void GenBuffers(int n, out int buffers) => buffers = Next();
        public static void GenBuffers(int n, int[] buffers)
        {
            for (var i = 0; i < n; i++)
            {
                buffers[i] = Next();
            }
        }
        public static void BindBuffer(BufferTarget target, int buffer) => boundBuffer[target] = buffer;
        public static void BufferData(BufferTarget target, IntPtr size, IntPtr data, BufferUsage usage) => GLRecord.BufferSizes[boundBuffer.GetValueOrDefault(target)] = (long)size;
        public static void BufferData<T>(BufferTarget target, IntPtr size, T[] data, BufferUsage usage) where T : struct => BufferData(target, size, IntPtr.Zero, usage);
        public static void BufferSubData(BufferTarget target, IntPtr offset, IntPtr size, IntPtr data) { }
        public static void BufferSubData<T>(BufferTarget target, IntPtr offset, IntPtr size, T[] data) where T : struct { }
        public static void DeleteBuffer(int buffer) => GLRecord.BufferSizes.Remove(buffer);
        public static void DeleteBuffers(int n, ref int buffers) => DeleteBuffer(buffers);
        public static void DeleteBuffers(int n, int[] buffers)
        {
            for (var i = 0; i < n; i++)
            {
                DeleteBuffer(buffers[i]);
            }
        }

        public static int GenTexture() => Next();
        public static void GenTextures(int n, out int textures) => textures = Next();
        public static void GenTextures(int n, int[] textures)
        {
            for (var i = 0; i < n; i++)
            {
                textures[i] = Next();
            }
        }
        public static void ActiveTexture(TextureUnit texture) => activeUnit = (int)texture;
        public static void BindTexture(TextureTarget target, int texture) => boundTexture[activeUnit] = texture;
        public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels)
        {
            if (level == 0)
            {
                GLRecord.TextureSizes[boundTexture.GetValueOrDefault(activeUnit)] = (width, height);
            }
        }
        public static void TexImage2D<T>(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, T[] pixels) where T : struct
            => TexImage2D(target, level, internalformat, width, height, border, format, type, IntPtr.Zero);
        public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { }
        public static void TexParameter(TextureTarget target, TextureParameterName pname, float param) { }
        public static void GenerateMipmap(TextureTarget target) { }
        public static void DeleteTexture(int texture) => GLRecord.TextureSizes.Remove(texture);
        public static void DeleteTextures(int n, ref int textures) => DeleteTexture(textures);
        public static void DeleteTextures(int n, int[] textures)
        {
            for (var i = 0; i < n; i++)
            {
                DeleteTexture(textures[i]);
            }
        }

        public static int CreateShader(ShaderType type) => Next();
        public static void ShaderSource(int shader, string source) { }
        public static void CompileShader(int shader) { }
        public static void GetShader(int shader, ShaderParameter pname, out int @params) => @params = pname == ShaderParameter.CompileStatus ? 1 : 0;
        public static string GetShaderInfoLog(int shader) => "";
        public static void DeleteShader(int shader) { }
        public static int CreateProgram() => Next();
        public static void AttachShader(int program, int shader) { }
        public static void LinkProgram(int program) { }
        public static void GetProgram(int program, ProgramParameter pname, out int @params) => @params = pname == ProgramParameter.LinkStatus ? 1 : 0;
        public static void GetProgram(int program, GetProgramParameterName pname, out int @params) => GetProgram(program, (ProgramParameter)pname, out @params);
        public static string GetProgramInfoLog(int program) => "";
        public static void UseProgram(int program) { }
        public static void DeleteProgram(int program) { }
        public static int GetAttribLocation(int program, string name) => Location(attribs, program, name);
        public static int GetUniformLocation(int program, string name) => Location(uniforms, program, name);

        public static void EnableVertexAttribArray(int index) { }
        public static void DisableVertexAttribArray(int index) { }
        public static void VertexAttribPointer(int indx, int size, VertexAttribPointerType type, bool normalized, int stride, IntPtr ptr) { }
        public static void VertexAttribPointer<T>(int indx, int size, VertexAttribPointerType type, bool normalized, int stride, T[] ptr) where T : struct { }
        public static void Uniform1(int location, int x) { }
        public static void Uniform1(int location, float x) { }
        public static void Uniform2(int location, float x, float y) { }
        public static void Uniform4(int location, float x, float y, float z, float w) { }
        public static void UniformMatrix4(int location, int count, bool transpose, float[] value) { }

        public static void DrawArrays(BeginMode mode, int first, int count) => GLRecord.DrawArraysCalls++;
        public static void DrawArrays(PrimitiveType mode, int first, int count) => GLRecord.DrawArraysCalls++;
        public static void DrawArrays(All mode, int first, int count) => GLRecord.DrawArraysCalls++;
        public static void DrawElements(BeginMode mode, int count, DrawElementsType type, IntPtr indices) => DrawElements(All.Triangles, count, All.UnsignedShort, indices);
        public static void DrawElements(PrimitiveType mode, int count, DrawElementsType type, IntPtr indices) => DrawElements(All.Triangles, count, All.UnsignedShort, indices);
        public static void DrawElements(All mode, int count, All type, IntPtr indices)
        {
            GLRecord.DrawElementsCalls++;
            GLRecord.IndicesDrawn += count;
        }
    }
}
