// Stand-in for Android.Views: views with touch dispatch, MotionEvent, GestureDetector, ScaleGestureDetector.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    [Flags]
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, Pointer1Down = 5, PointerUp = 6, Pointer1Up = 6,
        HoverMove = 7, Scroll = 8, HoverEnter = 9, HoverExit = 10, Mask = 255, Pointer2Down = 261, Pointer2Up = 262,
        Pointer3Down = 517, Pointer3Up = 518, PointerIdShift = 8, PointerIndexShift = 8, PointerIdMask = 65280, PointerIndexMask = 65280
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0, ShiftOn = 1, AltOn = 2
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17,
        FillHorizontal = 7, FillVertical = 112, Fill = 119, Start = 8388611, End = 8388613
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private float[] xs, ys;

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public MetaKeyStates MetaState { get; private set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> 8;
        public int PointerCount => xs.Length;

        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return Obtain(downTime, eventTime, action, new[] { x }, new[] { y }, metaState);
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float[] xs, float[] ys, MetaKeyStates metaState = 0)
        {
            if (xs.Length == 0 || xs.Length != ys.Length)
            {
                throw new ArgumentException("one x and one y for each pointer");
            }
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, xs = (float[])xs.Clone(), ys = (float[])ys.Clone(), MetaState = metaState };
        }

        public static MotionEvent Obtain(MotionEvent other) => Obtain(other.DownTime, other.EventTime, other.Action, other.xs, other.ys, other.MetaState);
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public IViewParent Parent { get; internal set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool WillNotDraw { get; private set; }
        public int InvalidateCount { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        /// <summary>
        /// Only counts the call; no redraw follows, unlike Android.
        /// </summary>
        public void Invalidate() => InvalidateCount++;

        /// <summary>
        /// Only sets the size and calls OnSizeChanged when the size changes. Position is not kept,
        /// and unlike Android no OnLayout pass runs.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var (ow, oh) = (Width, Height);
            Width = r - l;
            Height = b - t;
            if (ow != Width || oh != Height)
            {
                OnSizeChanged(Width, Height, ow, oh);
            }
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.RuntimeException("The specified child already has a parent.");
            }
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        /// <summary>
        /// Offers the event to every child from last added to first and stops at the first that
        /// returns true. Bounds are not hit-tested, and no touch target is kept, so each Move and
        /// Up goes through the children again. Android instead routes an event only to a child
        /// under the pointer and sends the rest of the gesture to the child that took Down.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            for (var i = children.Count - 1; i >= 0; i--)
            {
                if (children[i].DispatchTouchEvent(e))
                {
                    return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e)
            {
            }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e)
            {
            }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }

        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private float lastX, lastY, downX, downY;
        private bool inTapRegion;

        public GestureDetector(IOnGestureListener listener) : this(null, listener)
        {
        }

        /// <summary>
        /// The context is ignored. Touch slop comes from ActivityHost density instead of
        /// ViewConfiguration.
        /// </summary>
        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        internal static float TouchSlop => 8 * Android.App.ActivityHost.Density;

        internal static void Focus(MotionEvent e, out float x, out float y)
        {
            var skip = e.ActionMasked == MotionEventActions.PointerUp ? e.ActionIndex : -1;
            float sx = 0, sy = 0;
            var n = 0;
            for (var i = 0; i < e.PointerCount; i++)
            {
                if (i != skip)
                {
                    sx += e.GetX(i);
                    sy += e.GetY(i);
                    n++;
                }
            }
            x = n > 0 ? sx / n : 0;
            y = n > 0 ? sy / n : 0;
        }

        /// <summary>
        /// Only down, scroll and single tap up are detected. OnShowPress, OnLongPress and OnFling
        /// are never called, and double taps are not reported, all of which Android's detector
        /// does. While the pointer stays in the tap region, scrolling starts only once the focus
        /// moves more than TouchSlop from the down point. For example, at density 2 the slop is 16,
        /// so a move of (10, 10) has a squared distance of 200, which is under 256 and still counts
        /// as a tap. After that, each Move of at least 1 pixel on either axis is reported.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            Focus(e, out var fx, out var fy);
            var handled = false;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    down = MotionEvent.Obtain(e);
                    downX = lastX = fx;
                    downY = lastY = fy;
                    inTapRegion = true;
                    handled = listener.OnDown(e);
                    break;
                case MotionEventActions.PointerDown:
                case MotionEventActions.PointerUp:
                    downX = lastX = fx;
                    downY = lastY = fy;
                    inTapRegion = false;
                    break;
                case MotionEventActions.Move:
                    if (down == null)
                    {
                        break;
                    }
                    var dx = lastX - fx;
                    var dy = lastY - fy;
                    if (inTapRegion)
                    {
                        if ((fx - downX) * (fx - downX) + (fy - downY) * (fy - downY) > TouchSlop * TouchSlop)
                        {
                            handled = listener.OnScroll(down, e, dx, dy);
                            lastX = fx;
                            lastY = fy;
                            inTapRegion = false;
                        }
                    }
                    else if (Math.Abs(dx) >= 1 || Math.Abs(dy) >= 1)
                    {
                        handled = listener.OnScroll(down, e, dx, dy);
                        lastX = fx;
                        lastY = fy;
                    }
                    break;
                case MotionEventActions.Up:
                    if (down != null && inTapRegion)
                    {
                        handled = listener.OnSingleTapUp(e);
                    }
                    down = null;
                    break;
                case MotionEventActions.Cancel:
                    down = null;
                    inTapRegion = false;
                    break;
            }
            return handled;
        }
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }

        private readonly IOnScaleGestureListener listener;
        private float initialSpan;

        /// <summary>
        /// The context is ignored. Quick scale by double tap and drag, which Android's detector
        /// supports, is not handled.
        /// </summary>
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public bool IsInProgress { get; private set; }
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float CurrentSpan { get; private set; }
        public float PreviousSpan { get; private set; }
        public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1;

        public bool OnTouchEvent(MotionEvent e)
        {
            var action = e.ActionMasked;
            var streamComplete = action == MotionEventActions.Up || action == MotionEventActions.Cancel;
            if (action == MotionEventActions.Down || streamComplete)
            {
                if (IsInProgress)
                {
                    listener.OnScaleEnd(this);
                    IsInProgress = false;
                    initialSpan = 0;
                }
                if (streamComplete)
                {
                    return true;
                }
            }
            var configChanged = action == MotionEventActions.Down || action == MotionEventActions.PointerUp || action == MotionEventActions.PointerDown;
            GestureDetector.Focus(e, out var fx, out var fy);
            var skip = action == MotionEventActions.PointerUp ? e.ActionIndex : -1;
            float devX = 0, devY = 0;
            var n = 0;
            for (var i = 0; i < e.PointerCount; i++)
            {
                if (i != skip)
                {
                    devX += Math.Abs(e.GetX(i) - fx);
                    devY += Math.Abs(e.GetY(i) - fy);
                    n++;
                }
            }
            var spanX = n > 0 ? devX / n * 2 : 0;
            var spanY = n > 0 ? devY / n * 2 : 0;
            var span = (float)Math.Sqrt(spanX * spanX + spanY * spanY);
            var wasInProgress = IsInProgress;
            FocusX = fx;
            FocusY = fy;
            if (IsInProgress && configChanged)
            {
                listener.OnScaleEnd(this);
                IsInProgress = false;
                initialSpan = span;
            }
            if (configChanged)
            {
                initialSpan = PreviousSpan = CurrentSpan = span;
            }
            // Scaling begins once the span differs from the span at the last pointer change by
            // more than twice the touch slop. Unlike Android, there is no minimum span check, so
            // two fingers close together can also start a scale.
            if (!IsInProgress && span > 0 && (wasInProgress || Math.Abs(span - initialSpan) > 2 * GestureDetector.TouchSlop))
            {
                PreviousSpan = CurrentSpan = span;
                IsInProgress = listener.OnScaleBegin(this);
            }
            if (action == MotionEventActions.Move)
            {
                CurrentSpan = span;
                var update = true;
                if (IsInProgress)
                {
                    update = listener.OnScale(this);
                }
                if (update)
                {
                    PreviousSpan = CurrentSpan;
                }
            }
            return true;
        }
    }
}
