/*
 * Hosts the OpenGL ES 2.0 surface for a POEGraphView, which does the GL drawing itself while this
 * class makes the context current and swaps buffers around it. PNG assets are decoded into raw
 * pixel byte arrays and handed to the graph view. OnLoad must run first: it fills the texture
 * list, calls InitGL and sets loaded, and DrawView does nothing before that.
 */
namespace POEMate.Droid
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Android.Content;
    using Android.Graphics;
    using Android.Runtime;
    using Android.Util;
    using OpenTK.Graphics;
    using OpenTK.Graphics.ES11;
    using OpenTK.Platform.Android;
    using POEMate;
    using POEMate.Droid;
    using GL = OpenTK.Graphics.ES20.GL;

    public class GLView : AndroidGameView
    {
        private POEGraphView XFView;
        private Context droidcontext;
        /// <summary>
        /// Set by OnLoad once textures and GL state exist; DrawView and the renderer's ShouldRedraw
        /// and ShouldReload handling check it so GL is not used earlier.
        /// </summary>
        public bool loaded = false;

        public GLView(Context context, POEGraphView xfview)
            : base(context)
        {
            this.XFView = xfview;
            this.droidcontext = context;
        }

        /// <summary>
        /// Returns the bitmap's raw pixels as width × height × 4 bytes, so it assumes four bytes
        /// per pixel; a 2×3 bitmap gives 24 bytes.
        /// </summary>
        public static byte[] bitmapToByteArray(Bitmap bm)
        {
            var size = bm.Width * bm.Height * 4;
            var bytes = new byte[size];
            var buffer = Java.Nio.ByteBuffer.Allocate(size);
            bm.CopyPixelsToBuffer(buffer);
            // Copying leaves the buffer position at its end; rewinding lets Get read from the
            // first byte.
            buffer.Rewind();
            buffer.Get(bytes);
            return bytes;
        }

        public void LoadTextures()
        {
            // The list is replaced on each call, so a reload does not append to old textures. The
            // Add order fixes each texture's index, from background.png at 0 to MasteryActive.png
            // at 7.
            this.XFView.Textures = new List<byte[]>();
            using (var stream = this.GetAssetStream("background.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("Assets.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("Inactive.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("MasteryInactive.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("Faces.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("Active.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("MasteryConnected.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
            using (var stream = this.GetAssetStream("MasteryActive.png")) this.XFView.Textures.Add(bitmapToByteArray(BitmapFactory.DecodeStream(stream)));
        }

        public void SetAscendancyBackground(string Ascendancy)
        {
            // An empty class name leaves the current background data unchanged.
            if (Ascendancy == "")
            {
                return;
            }

            using (var stream = this.GetAssetStream($"AscendancyBackground{Ascendancy}.png"))
                this.XFView.AscendancyBackgroundTextureData =
                    bitmapToByteArray(
                        BitmapFactory.DecodeStream(stream));
            // False selects the first ascendancy slot; SetAscendancy2Background fills the second
            // slot's data and passes true.
            this.XFView.SetAscendancyBackground(Ascendancy, false);
        }

        public void SetAscendancy2Background(string Ascendancy)
        {
            if (Ascendancy == "")
            {
                return;
            }

            using (var stream = this.GetAssetStream($"AscendancyBackground{Ascendancy}.png"))
                this.XFView.Ascendancy2BackgroundTextureData =
                    bitmapToByteArray(
                        BitmapFactory.DecodeStream(stream));
            this.XFView.SetAscendancyBackground(Ascendancy, true);
        }

        public Stream GetAssetStream(string AssetFile)
        {
            var filename = Path.Combine(
                System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/SkillTreeAssets",
                AssetFile);
            // When the downloaded assets are newer, the file is read from the SkillTreeAssets
            // folder under the documents folder; otherwise the packaged asset of the same name is
            // used. The caller owns and disposes the stream.
            if (SkillTreeAssetsVersion.IsOnlineAssetsNewer)
            {
                return new FileStream(filename, FileMode.Open);
            }

            return this.droidcontext.Resources.Assets.Open(AssetFile);
        }

        protected override void CreateFrameBuffer()
        {
            // Tries ES 2.0 with the default graphics mode first, then retries with a zero color
            // format and no depth, stencil or multisampling. Each failure is logged and, with
            // TraceGL on, added to GLErrors; the exception is thrown only if both attempts fail.
            this.ContextRenderingApi = GLVersion.ES2;
            try
            {
                base.CreateFrameBuffer();
                return;
            }
            catch (Exception e)
            {
                Log.Verbose("GLView", "{0}", e);
                if (StaticDimensions.TraceGL)
                {
                    App.UISwitch.GLErrors +=
                        "DefaultFrameBuffer: " + e.ToString() + Environment.NewLine;
                }
            }

            try
            {
                this.GraphicsMode = new AndroidGraphicsMode(new ColorFormat(0), 0, 0, 0, 0, false);
                base.CreateFrameBuffer();
                return;
            }
            catch (Exception ex2)
            {
                Log.Verbose("GLView", "{0}", ex2);
                if (StaticDimensions.TraceGL)
                {
                    App.UISwitch.GLErrors +=
                        "LowModeFrameBuffer: " + ex2.ToString() + Environment.NewLine;
                }
            }

            throw new Exception("Can't load egl, aborting");
        }

        public void DrawView()
        {
            // Skipped until OnLoad sets loaded. The context is made current so DrawGL's calls
            // reach this surface, and SwapBuffers then shows the frame; the TraceGL checks only
            // record missing contexts and GL error codes.
            if (!this.loaded)
            {
                return;
            }

            if (StaticDimensions.TraceGL && this.GraphicsContext == null)
            {
                App.UISwitch.GLErrors +=
                    "MakeCurrent: NO CONTEXT !!!!!!" + Environment.NewLine;
            }

            this.MakeCurrent();

            if (StaticDimensions.TraceGL)
            {
                App.UISwitch.GLErrors +=
                    "MakeCurrent: " + GL.GetErrorCode() + Environment.NewLine;
            }

            if (StaticDimensions.TraceGL && this.GraphicsContext == null)
            {
                App.UISwitch.GLErrors +=
                    "DrawGL: NO CONTEXT !!!!!!" + Environment.NewLine;
            }

            this.XFView.DrawGL();

            if (StaticDimensions.TraceGL && this.GraphicsContext == null)
            {
                App.UISwitch.GLErrors +=
                    "SwapBuffers: NO CONTEXT !!!!!!" + Environment.NewLine;
            }

            this.SwapBuffers();
            if (StaticDimensions.TraceGL)
            {
                App.UISwitch.GLErrors +=
                    "SwapBuffers: " + GL.GetErrorCode() + Environment.NewLine;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Textures must be in place before InitGL, and loaded must be set before the first
            // DrawView, or that call returns without drawing.
            this.LoadTextures();
            this.XFView.InitGL();
            this.loaded = true;
            this.DrawView();
        }

        protected override void OnResize(EventArgs e)
        {
            // Redraws on each resize; before load this returns at once.
            this.DrawView();
        }
    }
}
