/*
 * Registers an Android renderer for POEGraphView that hosts a GLView and turns touch input into
 * view changes. Each touch goes to a pinch detector and, unless a pinch is under way, to a drag
 * detector. Pinches change the graph view's ScaleFactor, drags change its CTX and CTY offsets, and
 * a single finger lifted becomes a tap at those coordinates. Property changes from the Forms view
 * trigger texture reloads, tree rebuilds, projection updates or plain redraws. The IsScaling flag,
 * kept across touch events, stops a pinch from ending as a tap.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(POEMate.POEGraphView), typeof(POEMate.Droid.POEGraphViewRenderer))]

namespace POEMate.Droid
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Graphics;
    using Android.Views;
    using OpenTK;
    using POEMate;
    using POEMate.Droid;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Math = System.Math;

    public class POEGraphScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        readonly POEGraphViewRenderer view;
        const double MAXSCALEFACTOR = 7.0f;
        const double MINSCALEFACTOR = 0.8f;

        public POEGraphScaleListener(POEGraphViewRenderer view)
        {
            this.view = view;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            // Changes under 2% are refused, and returning false makes the detector keep
            // accumulating the span, so a slow pinch still acts once it passes 2%.
            if (Math.Abs(1 - detector.ScaleFactor) < 0.02)
            {
                return false;
            }

            // Only the pinch direction matters: each handled event scales by a fixed step,
            // pinching in (factor below 1) raises ScaleFactor and spreading lowers it. From 2.0,
            // pinching in gives 2.14 and spreading gives 1.86.
            var SF = view.XFView.ScaleFactor;
            if (detector.ScaleFactor < 1)
            {
                SF *= 1.07f;
            }

            if (detector.ScaleFactor > 1)
            {
                SF *= 0.93f;
            }
            System.Console.WriteLine($"{view.XFView.ScaleFactor}/{detector.ScaleFactor}={SF}");
            // The bounds are the dp values of 0.8 and 7.0 divided by UIScaleFactor, and the new
            // factor is clamped to them.
            float MINSCALF = (float)StaticDimensions.DP(MINSCALEFACTOR) / (float)StaticDimensions.UIScaleFactor;
            float MAXSCALF = (float)StaticDimensions.DP(MAXSCALEFACTOR) / (float)StaticDimensions.UIScaleFactor;
            if (SF > MAXSCALF)
            {
                SF = MAXSCALF;
            }

            if (SF < MINSCALF)
            {
                SF = MINSCALF;
            }

            view.XFView.ScaleFactor = SF;

            view.GLView.DrawView();
            App.UI.HideNodeTooltip();

            return true;
        }
    }

    public class POEGraphGestureListener : GestureDetector.SimpleOnGestureListener
    {
        private POEGraphViewRenderer view;
        static readonly float MINMOVEDELTA = 5;
        float CTXDelta, CTYDelta;
        RectF NodeRect = new RectF();

        public POEGraphGestureListener(POEGraphViewRenderer view)
        {
            this.view = view;
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            return base.OnSingleTapUp(e);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // distanceX and distanceY are the previous position minus the current one, so
            // subtracting sums the finger's travel since the last applied move.
            CTXDelta -= distanceX;
            CTYDelta -= distanceY;
            // Travel is applied only once either axis reaches 5 px; smaller moves keep
            // accumulating. Dragging 3 px and then 3 px right with ScaleFactor 2 adds 6 × 2 × 1.5
            // = 18 to CTX.
            if (Math.Abs(CTXDelta) < MINMOVEDELTA && Math.Abs(CTYDelta) < MINMOVEDELTA)
            {
                return base.OnScroll(e1, e2, distanceX, distanceY);
            }

            view.XFView.CTX += CTXDelta * view.XFView.ScaleFactor * 1.5f;
            view.XFView.CTY += CTYDelta * view.XFView.ScaleFactor * 1.5f;
            CTXDelta = CTYDelta = 0;

            view.GLView.DrawView();

            App.UI.HideNodeTooltip();

            return base.OnScroll(e1, e2, distanceX, distanceY);
        }
    }

    public class POEGraphViewRenderer : ViewRenderer<Xamarin.Forms.View, Android.Views.View>
    {
        private readonly POEGraphGestureListener _listener;
        private readonly POEGraphScaleListener _scalelistener;
        private readonly GestureDetector _detector;
        private readonly ScaleGestureDetector _scaledetector;
        public bool SkillTreeInitialized = false;
        public POEGraphView XFView;
        public GLView GLView;

        /// <summary>
        /// Runs when the Renderer property changes: starts the tree download and invalidates the
        /// view to request a redraw.
        /// </summary>
        public void InitSkillTree()
        {
            this.SkillTreeInitialized = true;
            App.skilltree.StartTreeDownload();
            this.Invalidate();
        }

        public POEGraphViewRenderer()
        {
            this.Bitmaps = new Dictionary<string, Bitmap>();
            this.ArcRect = new RectF();
            // A ViewGroup skips OnDraw by default; this lets the renderer draw.
            this.SetWillNotDraw(false);
            this._listener = new POEGraphGestureListener(this);
            this._scalelistener = new POEGraphScaleListener(this);
            this._detector = new GestureDetector(this._listener);
            this._scaledetector = new ScaleGestureDetector(this.Context, this._scalelistener);
        }

        public Dictionary<string, Bitmap> Bitmaps;
        private RectF ArcRect;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // A null new element means the renderer is being detached, so nothing is created.
            if (e.NewElement == null)
            {
                return;
            }

            this.XFView = (POEGraphView)e.NewElement;
            // Each attached element gets a fresh GLView bound to it, installed as the native
            // control, with this renderer handling its touches.
            this.GLView = new GLView(this.Context, this.XFView);
            this.SetNativeControl(this.GLView);
            this.GLView.Touch += this.HandleTouch;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "Renderer")
            {
                this.InitSkillTree();
            }

            if (e.PropertyName == "SearchText")
            {
                this.GLView.DrawView();
            }

            // Redraw requests that come before the GL view has loaded are dropped; OnLoad draws
            // once it finishes.
            if (e.PropertyName == nameof(POEGraphView.ShouldRedraw) && this.GLView.loaded)
            {
                this.XFView.UpdateGL();
                this.GLView.DrawView();
            }

            if (e.PropertyName == nameof(POEGraphView.ShouldReload))
            {
                // Clears the old textures, decodes them again and rebuilds the tree; GL data is
                // refreshed only after GL has loaded.
                this.XFView.ClearTextures();
                this.GLView.LoadTextures();
                this.XFView.InitTree();
                if (this.GLView.loaded)
                {
                    this.XFView.UpdateGL();
                }
            }

            if (e.PropertyName == nameof(POEGraphView.MasterWidth))
            {
                this.XFView.InitGLProjection();
                this.GLView.DrawView();
            }

            // A change of the primary class reloads both backgrounds; a change of the second class
            // reloads only its own.
            if (e.PropertyName == nameof(POEGraphView.AscendancyClass))
            {
                this.GLView.SetAscendancyBackground(this.XFView.AscendancyClass);
                this.GLView.SetAscendancy2Background(this.XFView.Ascendancy2Class);
            }

            if (e.PropertyName == nameof(POEGraphView.Ascendancy2Class))
            {
                this.GLView.SetAscendancy2Background(this.XFView.Ascendancy2Class);
            }
        }

        void HandleTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // The pinch detector sees every event; the drag detector is bypassed while a pinch is
            // flagged.
            this._scaledetector.OnTouchEvent(e.Event);
            if (!this.IsScaling)
            {
                this._detector.OnTouchEvent(e.Event);
            }

            // A second finger going down flags the gesture as a pinch.
            if (e.Event.Action == MotionEventActions.PointerDown || e.Event.Action == MotionEventActions.Pointer1Down ||
                e.Event.Action == MotionEventActions.Pointer2Down)
            {
                this.IsScaling = true;
            }

            if (e.Event.Action == MotionEventActions.Up)
            {
                // Lifting the last finger after a pinch only clears the flag, so the pinch is not
                // read as a tap.
                if (this.IsScaling)
                {
                    this.IsScaling = false;
                    return;
                }

                // Otherwise the touch is a tap: the GL context is made current, the graph view
                // handles the tap at the view coordinates, and the view is redrawn.
                this.GLView.MakeCurrent();
                this.XFView.TapOnCoords(e.Event.GetX(), e.Event.GetY());
                this.GLView.DrawView();
            }
        }

        private bool IsScaling;
    }
}
