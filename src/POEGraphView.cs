/*
 * A Xamarin.Forms view that holds the passive tree's camera (CTX, CTY, ScaleFactor), the open and
 * closed state of both ascendancy panels, and the OpenGL ES 2 drawing of App.skilltree. Bindable
 * properties carry this state out of the view. Redraw and Reload flip a bool, so each call changes
 * the value and raises a change. A tap is converted by ScreenToTree and either toggles an
 * ascendancy panel or goes to the tree. For drawing, InitGL compiles the shader and drops old GL
 * objects, and UpdateGL rebuilds each layer's vertices (BuildLists) and uploads them. DrawGL then
 * uploads any changed textures and draws the layers in order, with a transform that inverts
 * ScreenToTree. InitGL has to run on a live context before DrawGL draws anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.ES20;
using PoEClasses;
using Xamarin.Forms;

namespace POEMate
{
    public class POEGraphView : View
    {
        public static readonly BindableProperty CTXProperty =
            BindableProperty.Create(nameof(CTX), typeof(float), typeof(POEGraphView), 0f);
        public static readonly BindableProperty CTYProperty =
            BindableProperty.Create(nameof(CTY), typeof(float), typeof(POEGraphView), 0f);
        public static readonly BindableProperty ScaleFactorProperty =
            BindableProperty.Create(nameof(ScaleFactor), typeof(float), typeof(POEGraphView), 1.5f);
        public static readonly BindableProperty MasterWidthProperty =
            BindableProperty.Create(nameof(MasterWidth), typeof(int), typeof(POEGraphView), 0);
        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(POEGraphView), "", BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                // The search runs before Redraw, so the IsSearchedFor marks read by BuildLists are
                // already set. Redraw still happens when App.skilltree is null.
                App.skilltree?.SearchNodes((string)newvalue);
                ((POEGraphView)bindable).Redraw();
            });
        public static readonly BindableProperty AscendancyClassProperty =
            BindableProperty.Create(nameof(AscendancyClass), typeof(string), typeof(POEGraphView), "");
        public static readonly BindableProperty Ascendancy2ClassProperty =
            BindableProperty.Create(nameof(Ascendancy2Class), typeof(string), typeof(POEGraphView), "");
        public static readonly BindableProperty ShouldRedrawProperty =
            BindableProperty.Create(nameof(ShouldRedraw), typeof(bool), typeof(POEGraphView), false);
        public static readonly BindableProperty ShouldReloadProperty =
            BindableProperty.Create(nameof(ShouldReload), typeof(bool), typeof(POEGraphView), false);

        public SkillTree skilltree;
        public List<byte[]> Textures = new List<byte[]>();
        public byte[] AscendancyBackgroundTextureData;
        public byte[] Ascendancy2BackgroundTextureData;
        public bool AscendancyPanelOpen;
        public bool Ascendancy2PanelOpen;

        public float CTX
        {
            get { return (float)GetValue(CTXProperty); }
            set { SetValue(CTXProperty, value); }
        }

        public float CTY
        {
            get { return (float)GetValue(CTYProperty); }
            set { SetValue(CTYProperty, value); }
        }

        public float ScaleFactor
        {
            get { return (float)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        public int MasterWidth
        {
            get { return (int)GetValue(MasterWidthProperty); }
            set { SetValue(MasterWidthProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public string AscendancyClass
        {
            get { return (string)GetValue(AscendancyClassProperty); }
            set { SetValue(AscendancyClassProperty, value); }
        }

        public string Ascendancy2Class
        {
            get { return (string)GetValue(Ascendancy2ClassProperty); }
            set { SetValue(Ascendancy2ClassProperty, value); }
        }

        public bool ShouldRedraw
        {
            get { return (bool)GetValue(ShouldRedrawProperty); }
            set { SetValue(ShouldRedrawProperty, value); }
        }

        public bool ShouldReload
        {
            get { return (bool)GetValue(ShouldReloadProperty); }
            set { SetValue(ShouldReloadProperty, value); }
        }

        public void Redraw()
        {
            // Flipping the value, instead of setting it to true, means SetValue always sees a
            // different value and raises the change every time.
            ShouldRedraw = !ShouldRedraw;
        }

        public void Reload()
        {
            ShouldReload = !ShouldReload;
        }

        // The view's centre (px) shows the tree point (-CTX, -CTY); ScaleFactor is tree units per pixel.
        public Point ScreenToTree(double x, double y)
        {
            // For example, on a 1080x1920 screen with ScaleFactor 1.5 and CTX -100, a tap at (640,
            // 960) gives tree x = 100*1.5 + 100 = 250. DrawGL maps 250 back to 540 + (250 -
            // 100)/1.5 = 640.
            return new Point((x - StaticDimensions.AndroidWidth / 2) * ScaleFactor - CTX, (y - StaticDimensions.AndroidHeight / 2) * ScaleFactor - CTY);
        }

        public void MoveToChar(int classIndex)
        {
            if (App.skilltree == null || !App.skilltree.StartNodes.ContainsKey(classIndex))
            {
                return;
            }
            Point start = App.skilltree.StartNodes[classIndex].Position;
            // Setting CTX and CTY to the negated start position puts the class start at the view's
            // centre.
            CTX = -(float)start.X;
            CTY = -(float)start.Y;
            Redraw();
        }

        public void TapOnCoords(double x, double y)
        {
            Point tree = ScreenToTree(x, y);
            // Ascendancy buttons take precedence over nodes. The tooltip gets the screen position
            // in dp, and Redraw runs in both cases.
            if (!TapOnAscendancyButton(tree))
            {
                App.skilltree.TapOnCoords(tree.X, tree.Y);
                if (App.skilltree.LastTappedNode != null)
                {
                    App.UI.ShowNodeTooltip(App.skilltree.LastTappedNode, x.DP(), y.DP());
                }
                else
                {
                    App.UI.HideNodeTooltip();
                }
            }
            Redraw();
        }

        bool TapOnAscendancyButton(Point tree)
        {
            if (string.IsNullOrEmpty(AscendancyClass))
            {
                return false;
            }
            if (IsOnButton(App.skilltree.AscendancyButtonCenter, App.skilltree.AscendancyButtonOff, tree))
            {
                AscendancyPanelOpen = !AscendancyPanelOpen;
                return true;
            }
            if (!string.IsNullOrEmpty(Ascendancy2Class) && IsOnButton(App.skilltree.Ascendancy2ButtonCenter, App.skilltree.Ascendancy2ButtonOff, tree))
            {
                Ascendancy2PanelOpen = !Ascendancy2PanelOpen;
                return true;
            }
            return false;
        }

        bool IsOnButton(Dictionary<string, Point> centers, POEBitmap button, Point tree)
        {
            Point center;
            if (button == null || !centers.TryGetValue(AscendancyClass, out center))
            {
                return false;
            }
            // The hit area is a circle with a radius of half the off-state bitmap's larger side.
            // For example, a 100x80 button gives r 50, so a tap at offset (40, 30) is a hit, since
            // 1600 + 900 = 2500.
            double r = Math.Max(button.Width, button.Height) / 2;
            return Math.Pow(tree.X - center.X, 2) + Math.Pow(tree.Y - center.Y, 2) <= r * r;
        }

        public bool IsNodeClickable(SkillNode node)
        {
            // Non-ascendancy nodes are always clickable. Ascendancy nodes are clickable only while
            // their own panel is open and they belong to that panel's class. BuildLists uses this
            // test to hide nodes and links.
            if (!node.IsAscendancy)
            {
                return true;
            }
            if (node.IsAscendancy2)
            {
                return Ascendancy2PanelOpen && node.Ascendancy == Ascendancy2Class;
            }
            return AscendancyPanelOpen && node.Ascendancy == AscendancyClass;
        }

        class GLLayer
        {
            public int Tex, Vbo, Uploaded;
            public List<float> V = new List<float>();
            public List<ushort> I = new List<ushort>();
            public ushort[] Indices = new ushort[0];
        }

        // Layers in drawing order and the texture each one samples (0-7: Textures, 8-9: ascendancy discs).
        const int BG = 0, Disc = 1, Groups = 3, Paths = 4, NodesOff = 5, MasteryOff = 6, MasteryLinked = 7, MasteryOn = 8, NodesOn = 9, Faces = 10, Overlay = 11;
        /// <summary>
        /// Layers are drawn in array order, so later ones paint over earlier ones. Index 2 is the
        /// second disc, Disc + 1, sampling slot 9.
        /// </summary>
        static readonly int[] LayerTextures = { 0, 8, 9, 1, 1, 2, 3, 6, 7, 5, 4, 1 };
        GLLayer[] layers;
        /// <summary>
        /// GL texture name for each slot, and the array it was last uploaded from; UploadTextures
        /// compares them by reference.
        /// </summary>
        readonly int[] texIds = new int[10];
        readonly byte[][] texLoaded = new byte[10][];
        /// <summary>
        /// The ascendancy whose disc image was supplied for each panel. BuildLists draws a disc
        /// only when this matches the current class.
        /// </summary>
        readonly string[] discNames = new string[2];
        /// <summary>
        /// Frame bitmaps by file name, built from the tree's NodesSprites atlas and cleared by
        /// InitTree when the tree changes.
        /// </summary>
        readonly Dictionary<string, POEBitmap> frames = new Dictionary<string, POEBitmap>();
        /// <summary>
        /// A 1x1 frame on a 1x1 texture gives UVs 0 to 1, so quads using it show the whole texture.
        /// </summary>
        readonly POEBitmap whole = new POEBitmap(new Art2D { w = 1, h = 1 }, 1, 1);
        List<SkillNode[]> links;
        int program, aPos, aTex, uTr, uTex, viewX, viewW;

        public void InitGL()
        {
            program = GL.CreateProgram();
            // Positions are scaled by u_tr.xy and shifted by u_tr.zw. This lets one program draw
            // the background in clip units and the tree in tree units.
            GL.AttachShader(program, Shader(ShaderType.VertexShader, "attribute vec2 a_pos; attribute vec2 a_tex; uniform vec4 u_tr; varying vec2 v_tex; void main() { v_tex = a_tex; gl_Position = vec4(a_pos * u_tr.xy + u_tr.zw, 0.0, 1.0); }"));
            GL.AttachShader(program, Shader(ShaderType.FragmentShader, "precision mediump float; varying vec2 v_tex; uniform sampler2D u_tex; void main() { gl_FragColor = texture2D(u_tex, v_tex); }"));
            GL.LinkProgram(program);
            aPos = GL.GetAttribLocation(program, "a_pos");
            aTex = GL.GetAttribLocation(program, "a_tex");
            uTr = GL.GetUniformLocation(program, "u_tr");
            uTex = GL.GetUniformLocation(program, "u_tex");
            // Alpha blending lets sprites with transparent pixels overlap the layers below them.
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            InitGLProjection();
            links = null;
            layers = null; // a new context holds none of the old buffers and textures
            // Zeroing both arrays makes UploadTextures upload every slot again on the new context;
            // with texLoaded kept, the reference check would skip them.
            Array.Clear(texIds, 0, texIds.Length);
            Array.Clear(texLoaded, 0, texLoaded.Length);
            UpdateGL();
        }

        static int Shader(ShaderType type, string source)
        {
            int shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            // Compile logs are gathered only when TraceGL is set.
            if (StaticDimensions.TraceGL)
            {
                App.UISwitch.GLErrors += type + ": " + GL.GetShaderInfoLog(shader) + Environment.NewLine;
            }
            return shader;
        }

        // The links drawn (masteries and links between ascendancies or out of one have no line), then the lists.
        public void InitTree()
        {
            // links stays null, so the next UpdateGL tries InitTree again.
            if (skilltree == null || !skilltree.IsLoaded)
            {
                return;
            }
            links = skilltree.NodeLinks.Select(l => new[] { skilltree.SkillNodes[l[0]], skilltree.SkillNodes[l[1]] })
                .Where(l => !l[0].IsMastery && !l[1].IsMastery && l[0].Ascendancy == l[1].Ascendancy).ToList();
            // Cached frames come from the old tree's atlas, so they are dropped before rebuilding.
            frames.Clear();
            BuildLists();
        }

        public void UpdateGL()
        {
            // The first call after InitGL builds links and lists; later calls only rebuild the
            // lists. Until the tree loads, layers stays null and nothing is uploaded.
            if (links == null)
            {
                InitTree();
            }
            else
            {
                BuildLists();
            }
            if (layers == null)
            {
                return;
            }
            foreach (GLLayer l in layers)
            {
                if (l.Vbo == 0)
                {
                    l.Vbo = GL.GenBuffer();
                }
                GL.BindBuffer(BufferTarget.ArrayBuffer, l.Vbo);
                float[] data = l.V.ToArray();
                // When the float count is the same as the last created buffer, the data goes
                // through ChangeGLBuffer. Otherwise CreateGLBuffer makes a new buffer and Uploaded
                // records its size.
                if (data.Length == l.Uploaded)
                {
                    data.ChangeGLBuffer(BufferTarget.ArrayBuffer);
                }
                else
                {
                    data.CreateGLBuffer(BufferTarget.ArrayBuffer, BufferUsage.DynamicDraw);
                    l.Uploaded = data.Length;
                }
                // DrawGL draws this copy, which matches the uploaded vertices even after a later
                // BuildLists clears I.
                l.Indices = l.I.ToArray();
            }
        }

        void BuildLists()
        {
            SkillTree st = skilltree;
            if (layers == null)
            {
                // Layers are made once, one for each LayerTextures entry; later builds clear only
                // their lists and keep their buffers.
                layers = LayerTextures.Select(t => new GLLayer { Tex = t }).ToArray();
            }
            foreach (GLLayer l in layers)
            {
                l.V.Clear();
                l.I.Clear();
            }
            // A 2x2 quad at the origin fills the clip square, since DrawGL draws BG with scale (1,
            // -1) and no offset.
            Quad(layers[BG], 0, 0, 2, 2, whole);
            for (int i = 0; i < 2; i++)
            {
                string name = i == 0 ? AscendancyClass : Ascendancy2Class;
                SkillNode start = st.SkillNodes.Values.FirstOrDefault(p => p.AscendancyStart && p.Ascendancy == name);
                if ((i == 0 ? AscendancyPanelOpen : Ascendancy2PanelOpen) && start != null && discNames[i] == name)
                {
                    // The disc reaches the ascendancy's farthest node from its start, plus a tap
                    // radius. For example, a farthest node at 300 and a radius of 50 give a quad
                    // 700 wide.
                    double r = st.SkillNodes.Values.Where(p => p.Ascendancy == name).Max(p => Dist(p.Position, start.Position)) + SkillNode.NodeTapRadius[3];
                    Quad(layers[Disc + i], start.Position.X, start.Position.Y, 2 * r, 2 * r, whole);
                }
            }
            foreach (POEBitmap g in st.AssetImages)
            {
                Quad(layers[Groups], g.Position.X, g.Position.Y, g.Width, g.Height, g);
            }
            foreach (SkillNode[] l in links.Where(l => IsNodeClickable(l[0]) && IsNodeClickable(l[1])))
            {
                Path(layers[Paths], Connection(l[0], l[1]), PathColor(l[0], l[1]));
            }
            // Nodes with ID 0 or less or with StartID 0 or more are skipped here. Class starts are
            // drawn from StartNodes below.
            foreach (SkillNode n in st.SkillNodes.Values.Where(p => p.ID > 0 && p.StartID < 0 && IsNodeClickable(p)))
            {
                double x = n.Position.X, y = n.Position.Y, size = Math.Max(n.Width, n.Height);
                if (n.AscendancyStart)
                {
                    // An ascendancy start gets only this sprite: no icon, frame or marks.
                    Quad(layers[Overlay], x, y, st.AscendancyStart.Width, st.AscendancyStart.Height, st.AscendancyStart);
                    continue;
                }
                // Allocated nodes and masteries go to later layers, so they are drawn above
                // unallocated ones.
                int layer = n.IsMastery ? (n.IsActive ? MasteryOn : n.IsMasteryConnected ? MasteryLinked : MasteryOff) : n.IsActive ? NodesOn : NodesOff;
                if (n.TextureCoords != null && n.Width > 0)
                {
                    Quad(layers[layer], x, y, n.Width, n.Height, n);
                }
                if (!n.IsMastery)
                {
                    POEBitmap frame = Frame(n);
                    Quad(layers[layer], x, y, frame.Width, frame.Height, frame);
                    // For framed nodes, the frame's size sets the size of the radius and search
                    // marks; masteries keep their icon's size.
                    size = Math.Max(frame.Width, frame.Height);
                }
                if (n.IsSocket)
                {
                    POEBitmap gem;
                    st.JewelGems.TryGetValue(n.ContainJewel?.Base ?? "None", out gem);
                    // An empty socket or an unknown jewel base falls back to the "None" gem.
                    gem = gem ?? st.JewelGems["None"];
                    Quad(layers[Overlay], x, y, gem.Width, gem.Height, gem);
                }
                if (n.InJewelRadius)
                {
                    POEBitmap mark = n.IsActive ? st.InRadiusActive : st.InRadiusInactive;
                    Quad(layers[Overlay], x, y, size * 1.2, size * 1.2, mark);
                }
                if (n.IsSearchedFor)
                {
                    Quad(layers[Overlay], x, y, size * 1.6, size * 1.6, st.SearchMask);
                }
            }
            foreach (SkillNode j in JewelManager.JeweledNodes.Where(p => p.ContainJewel != null && p.ContainJewel.Radius > 0))
            {
                // The diameter is twice the radius truncated to an int, times the node's Scale.
                // For example, Radius 800.5 and Scale 1 give 1600.
                double d = 2 * (int)j.ContainJewel.Radius * j.Scale;
                Quad(layers[Overlay], j.Position.X, j.Position.Y, d, d, st.JewelRadiusColor);
            }
            foreach (StartNode s in st.StartNodes.Values)
            {
                Quad(layers[Faces], s.Position.X, s.Position.Y, st.InactiveFace.Width, st.InactiveFace.Height, st.InactiveFace);
                // Every class gets the inactive face, and the chosen class or classes also get
                // their own art on top.
                if (s.ID == st.ClassIndex || s.ID == st.ClassIndex2)
                {
                    Quad(layers[Faces], s.Position.X, s.Position.Y, s.Width, s.Height, s);
                }
            }
            Button(st.AscendancyButtonCenter, st.AscendancyButtonRotation, AscendancyPanelOpen ? st.AscendancyButtonOn : st.AscendancyButtonOff, true);
            Button(st.Ascendancy2ButtonCenter, st.Ascendancy2ButtonRotation, Ascendancy2PanelOpen ? st.Ascendancy2ButtonOn : st.Ascendancy2ButtonOff, !string.IsNullOrEmpty(Ascendancy2Class));
        }

        void Button(Dictionary<string, Point> centers, Dictionary<string, double> rotations, POEBitmap b, bool shown)
        {
            Point c;
            if (shown && b != null && !string.IsNullOrEmpty(AscendancyClass) && centers.TryGetValue(AscendancyClass, out c))
            {
                // rotations must hold an entry for each class that centers holds.
                Quad(layers[Overlay], c.X, c.Y, b.Width, b.Height, b, rotations[AscendancyClass]);
            }
        }

        static double Dist(Point a, Point b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        POEBitmap Frame(SkillNode n)
        {
            if (n.UnallocatedFrameFile == "")
            {
                // Frame file names come from the node kind and are stored on the node. For
                // example, a notable gets "NotableFrameAllocated.png", and
                // "NotableFrameCanAllocate.png" while WillActivate.
                string kind = n.IsSocket ? "JewelFrame" : n.IsAscendancy ? (n.Size > 1 ? "AscendancyLargeFrame" : "AscendancySmallFrame") : n.Size == 3 ? "KeystoneFrame" : n.Size == 2 ? "NotableFrame" : "Skill_Frame_";
                n.AllocatedFrameFile = kind + "Allocated.png";
                n.UnallocatedFrameFile = kind + "Unallocated.png";
            }
            string name = n.IsActive ? n.AllocatedFrameFile : n.WillActivate ? n.UnallocatedFrameFile.Replace("Unallocated", "CanAllocate") : n.UnallocatedFrameFile;
            POEBitmap frame;
            if (!frames.TryGetValue(name, out frame))
            {
                SpriteAtlas atlas = skilltree.NodesSprites;
                frames[name] = frame = new POEBitmap(atlas.frames[name].frame, atlas.meta.size.w, atlas.meta.size.h);
            }
            return frame;
        }

        POEBitmap PathColor(SkillNode a, SkillNode b)
        {
            if (a.IsActive && b.IsActive)
            {
                // Both ends active gives the active colour, or the will-deactivate colour if
                // either end will deactivate. Ends that are each active or about to be give the
                // will-activate colour; anything else is inactive.
                return a.WillDeactivate || b.WillDeactivate ? skilltree.WillDeactivatePathColor : skilltree.ActivePathColor;
            }
            return (a.IsActive || a.WillActivate) && (b.IsActive || b.WillActivate) ? skilltree.WillActivatePathColor : skilltree.InactivePathColor;
        }

        // Nodes on the same orbit of one group are joined by an arc round the group's centre, others by a straight line.
        static ConnectionCoords Connection(SkillNode a, SkillNode b)
        {
            var c = new ConnectionCoords { X1 = (float)a.Position.X, Y1 = (float)a.Position.Y, X2 = (float)b.Position.X, Y2 = (float)b.Position.Y };
            if (a.GroupSize > 0 && a.GroupSize == b.GroupSize && a.GroupCenter == b.GroupCenter && a.StartID < 0 && b.StartID < 0)
            {
                c.R = (float)a.OrbitRadius;
                c.Arc1 = (float)Math.Atan2(a.Position.Y - a.GroupCenter.Y, a.Position.X - a.GroupCenter.X);
                c.Arc2 = (float)Math.Atan2(b.Position.Y - b.GroupCenter.Y, b.Position.X - b.GroupCenter.X);
                double sweep = c.Arc2 - c.Arc1;
                // This brings the sweep into -π..π, so the arc takes the short way. For example,
                // Arc1 170° and Arc2 -170° give a raw -340°, which becomes -340 + 360 = 20°,
                // clockwise.
                sweep -= 2 * Math.PI * Math.Round(sweep / (2 * Math.PI));
                c.clockwise = sweep > 0;
                c.Sweep = (float)Math.Abs(sweep);
            }
            return c;
        }

        static void Path(GLLayer l, ConnectionCoords c, POEBitmap color)
        {
            var pts = new List<Point> { new Point(c.X1, c.Y1) };
            // Arcs are cut into steps of at most π/24. For example, a 20° (0.349 rad) sweep gives
            // 1 + 2 = 3 steps, which is four points; straight links keep only their two ends.
            int steps = c.R > 0 ? 1 + (int)(c.Sweep / (Math.PI / 24)) : 1;
            // The orbit's centre is recovered from the first end and its angle.
            double cx = c.X1 - c.R * Math.Cos(c.Arc1), cy = c.Y1 - c.R * Math.Sin(c.Arc1);
            for (int i = 1; i < steps; i++)
            {
                double a = c.Arc1 + (c.clockwise ? 1 : -1) * c.Sweep * i / steps;
                pts.Add(new Point(cx + c.R * Math.Cos(a), cy + c.R * Math.Sin(a)));
            }
            pts.Add(new Point(c.X2, c.Y2));
            Art2D f = color.TextureCoords;
            // The ribbon extends half the colour bitmap's height on each side. v spans the
            // bitmap's rows, and u runs across its columns along the path.
            float w = color.Height / 2, v0 = f.y / color.TextureHeight, v1 = (f.y + f.h) / color.TextureHeight;
            int n0 = l.V.Count / 4;
            for (int i = 0; i < pts.Count; i++)
            {
                Point p = pts[Math.Max(i - 1, 0)], q = pts[Math.Min(i + 1, pts.Count - 1)];
                // Each normal comes from the points on either side, or from one side at the ends.
                // The 1e-9 keeps coincident points from dividing by zero.
                double len = Dist(p, q) + 1e-9, nx = (p.Y - q.Y) / len * w, ny = (q.X - p.X) / len * w;
                float u = (f.x + f.w * i / (float)(pts.Count - 1)) / color.TextureWidth;
                l.V.AddRange(new[] { (float)(pts[i].X + nx), (float)(pts[i].Y + ny), u, v0, (float)(pts[i].X - nx), (float)(pts[i].Y - ny), u, v1 });
                if (i > 0)
                {
                    // Each point adds two vertices, and the two triangles join this pair to the
                    // previous one. n0 counts vertices as floats divided by four.
                    int k = n0 + 2 * i;
                    l.I.AddRange(new[] { (ushort)(k - 2), (ushort)(k - 1), (ushort)k, (ushort)(k - 1), (ushort)(k + 1), (ushort)k });
                }
            }
        }

        static void Quad(GLLayer l, double x, double y, double w, double h, POEBitmap b, double rotation = 0)
        {
            var m = new DrawMatrix { PositionX = (float)x, PositionY = (float)y, Width = (float)w, Height = (float)h };
            Art2D f = b.TextureCoords;
            float u0 = f.x / b.TextureWidth, v0 = f.y / b.TextureHeight, u1 = (f.x + f.w) / b.TextureWidth, v1 = (f.y + f.h) / b.TextureHeight;
            double cos = Math.Cos(rotation), sin = Math.Sin(rotation);
            int n = l.V.Count / 4;
            for (int k = 0; k < 4; k++)
            {
                // Corners go (-,-), (+,-), (+,+), (-,+) and are turned by rotation (radians) about
                // the centre. The indices below make triangles 0-1-2 and 0-2-3.
                double dx = (k == 1 || k == 2 ? 0.5 : -0.5) * m.Width * m.Scale, dy = (k > 1 ? 0.5 : -0.5) * m.Height * m.Scale;
                l.V.AddRange(new[] { (float)(m.PositionX + dx * cos - dy * sin), (float)(m.PositionY + dx * sin + dy * cos), k == 1 || k == 2 ? u1 : u0, k > 1 ? v1 : v0 });
            }
            l.I.AddRange(new[] { (ushort)n, (ushort)(n + 1), (ushort)(n + 2), (ushort)n, (ushort)(n + 2), (ushort)(n + 3) });
        }

        public void DrawGL()
        {
            // Nothing is drawn before InitGL has made the program or before any lists exist.
            if (program == 0 || layers == null)
            {
                return;
            }
            UploadTextures();
            GL.ClearColor(0, 0, 0, 1);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GL.UseProgram(program);
            GL.Uniform1(uTex, 0);
            GL.EnableVertexAttribArray(aPos);
            GL.EnableVertexAttribArray(aTex);
            // Tree point (x, y) shows at pixel (W/2 + (x + CTX) / ScaleFactor, H/2 + (y + CTY) / ScaleFactor), as ScreenToTree reads taps.
            float w = (float)StaticDimensions.AndroidWidth, h = (float)StaticDimensions.AndroidHeight, sf = ScaleFactor;
            // The viewport starts at viewX, so clip x = 2(px - viewX)/viewW - 1 and clip y = 1 -
            // 2py/h. Putting the pixel mapping above into these gives the scales and offsets here.
            float sx = 2 / (sf * viewW), ox = 2 * (w / 2 + CTX / sf - viewX) / viewW - 1, sy = -2 / (sf * h), oy = -2 * CTY / (sf * h);
            for (int i = 0; i < layers.Length; i++)
            {
                GLLayer l = layers[i];
                // Empty layers are skipped, as are layers whose texture slot holds no data, such
                // as a disc with no image.
                if (l.Indices.Length == 0 || texIds[l.Tex] == 0)
                {
                    continue;
                }
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, texIds[l.Tex]);
                if (i == BG)
                {
                    GL.Uniform4(uTr, 1, -1, 0, 0);
                }
                else
                {
                    GL.Uniform4(uTr, sx, sy, ox, oy);
                }
                GL.BindBuffer(BufferTarget.ArrayBuffer, l.Vbo);
                // 16-byte stride is four floats per vertex; texture coordinates start 8 bytes in.
                GL.VertexAttribPointer(aPos, 2, VertexAttribPointerType.Float, false, 16, IntPtr.Zero);
                GL.VertexAttribPointer(aTex, 2, VertexAttribPointerType.Float, false, 16, new IntPtr(8));
                l.Indices.DrawGLElements();
            }
        }

        // Each texture goes to GL when its data changes: after LoadTextures, a reload, a new GL context, or a new ascendancy disc.
        void UploadTextures()
        {
            for (int i = 0; i < texIds.Length; i++)
            {
                // Slots 0-7 come from Textures, and slots past its end are null; slots 8 and 9 are
                // the two disc images.
                byte[] data = i < 8 ? (i < Textures.Count ? Textures[i] : null) : i == 8 ? AscendancyBackgroundTextureData : Ascendancy2BackgroundTextureData;
                // The check is by reference: a new array is uploaded, but changes made to the same
                // array are not.
                if (data == texLoaded[i])
                {
                    continue;
                }
                if (texIds[i] != 0)
                {
                    GL.DeleteTexture(texIds[i]);
                }
                // Null data deletes the texture and leaves the slot at 0, so DrawGL skips every
                // layer sampling it.
                texIds[i] = data == null ? 0 : GL.GenTexture();
                texLoaded[i] = data;
                if (data == null)
                {
                    continue;
                }
                // Data is RGBA, four bytes per pixel.
                Art2D size = TextureSize(i, data.Length / 4);
                GL.BindTexture(TextureTarget.Texture2D, texIds[i]);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, size.w, size.h, 0, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            }
        }

        // The atlas' size where the pixels fit it, else the square the pixels make (background, ascendancy discs).
        Art2D TextureSize(int i, int pixels)
        {
            SpriteAtlas atlas = i == 1 ? skilltree?.AssetSprites : i == 4 ? skilltree?.FacesSprites : i >= 2 && i <= 7 ? skilltree?.NodesSprites : null;
            Art2D size = atlas == null ? null : new Art2D { w = atlas.meta.size.w, h = i == 3 || i >= 6 ? 1024 : atlas.meta.size.h };
            if (size != null && size.w * size.h == pixels)
            {
                return size;
            }
            // For example, 1,000,000 pixels with no matching atlas give a 1000x1000 texture.
            int side = Math.Max(1, (int)Math.Sqrt(pixels));
            return new Art2D { w = side, h = pixels / side };
        }

        public void ClearTextures()
        {
            // A new empty list makes every slot read null, so the next UploadTextures deletes all
            // tree textures.
            Textures = new List<byte[]>();
        }

        // The tree shows beside the side panel, MasterWidth dp wide.
        public void InitGLProjection()
        {
            // The side panel's width is turned from dp into pixels, and the tree gets the rest of
            // the screen width, at least 1 pixel.
            viewX = (int)StaticDimensions.PX(MasterWidth * StaticDimensions.UIScaleFactor);
            viewW = Math.Max(1, (int)StaticDimensions.AndroidWidth - viewX);
            GL.Viewport(viewX, 0, viewW, (int)StaticDimensions.AndroidHeight);
        }

        public void SetAscendancyBackground(string Ascendancy, bool Secondary)
        {
            // This stores which ascendancy's disc is now supplied; BuildLists draws it only when
            // it matches the panel's class.
            discNames[Secondary ? 1 : 0] = Ascendancy;
            Redraw();
        }
    }
}
