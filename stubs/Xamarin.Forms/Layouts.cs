// Stand-in for Xamarin.Forms: layouts (Layout, Layout<T>, ContentView, Frame, ScrollView, StackLayout, Grid, AbsoluteLayout) with plain arithmetic layout.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface IViewContainer<T> where T : VisualElement
    {
        IList<T> Children { get; }
    }

    public class ChildCollection<T> : Collection<T> where T : View
    {
        readonly Layout<T> owner;
        internal ChildCollection(Layout<T> owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            owner.InsertLogical(index, item);
            owner.ChildAddedToList(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            owner.RemoveLogical(item);
            owner.ChildRemovedFromList(item);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            defaultValueCreator: b => ((Layout)b).DefaultPadding);

        public event EventHandler LayoutChanged;

        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        internal virtual Thickness DefaultPadding => default(Thickness);

        internal IEnumerable<View> VisibleViews => LogicalChildren.OfType<View>().Where(v => v.IsVisible);

        public void ForceLayout() => UpdateChildrenLayout();

        protected void UpdateChildrenLayout()
        {
            if (Width < 0 || Height < 0) return;
            Thickness p = Padding;
            LayoutChildren(p.Left, p.Top, Math.Max(0, Width - p.HorizontalThickness), Math.Max(0, Height - p.VerticalThickness));
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateChildrenLayout();
        }

        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (View child in VisibleViews) LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Thickness p = Padding;
            Size s = MeasureChildren(widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness);
            return new SizeRequest(new Size(s.Width + p.HorizontalThickness, s.Height + p.VerticalThickness));
        }

        internal virtual Size MeasureChildren(double width, double height)
        {
            double w = 0, h = 0;
            foreach (View child in VisibleViews)
            {
                Size r = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                w = Math.Max(w, r.Width);
                h = Math.Max(h, r.Height);
            }
            return new Size(w, h);
        }

        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region)
        {
            if (child is View v)
            {
                Thickness m = v.Margin;
                region = new Rectangle(region.X + m.Left, region.Y + m.Top, Math.Max(0, region.Width - m.HorizontalThickness), Math.Max(0, region.Height - m.VerticalThickness));
                LayoutAlignment ho = v.HorizontalOptions.Alignment, vo = v.VerticalOptions.Alignment;
                if (ho != LayoutAlignment.Fill || vo != LayoutAlignment.Fill)
                {
                    Size req = v.Measure(region.Width, region.Height).Request;
                    double w = ho == LayoutAlignment.Fill ? region.Width : Math.Min(req.Width, region.Width);
                    double h = vo == LayoutAlignment.Fill ? region.Height : Math.Min(req.Height, region.Height);
                    region = new Rectangle(region.X + (region.Width - w) * Factor(ho), region.Y + (region.Height - h) * Factor(vo), w, h);
                }
            }
            child.Layout(region);
        }

        static double Factor(LayoutAlignment a) => a == LayoutAlignment.Center ? 0.5 : a == LayoutAlignment.End ? 1 : 0;

        public void RaiseChild(View view) => MoveLogical(view, int.MaxValue);
        public void LowerChild(View view) => MoveLogical(view, 0);

        protected virtual void InvalidateLayout() => InvalidateMeasure();
        protected virtual void OnChildMeasureInvalidated() { }
        protected virtual bool ShouldInvalidateOnChildAdded(View child) => true;
        protected virtual bool ShouldInvalidateOnChildRemoved(View child) => true;

        internal void ChildMeasureInvalidated(object sender, EventArgs e) => OnChildMeasureInvalidated();

        internal void TrackChild(View view, bool added)
        {
            if (added)
            {
                view.MeasureInvalidated += ChildMeasureInvalidated;
                if (ShouldInvalidateOnChildAdded(view)) InvalidateLayout();
            }
            else
            {
                view.MeasureInvalidated -= ChildMeasureInvalidated;
                if (ShouldInvalidateOnChildRemoved(view)) InvalidateLayout();
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout, IViewContainer<T> where T : View
    {
        readonly ChildCollection<T> children;

        protected Layout() { children = new ChildCollection<T>(this); }

        public IList<T> Children => children;

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }

        internal void ChildAddedToList(T view)
        {
            OnAdded(view);
            TrackChild(view, true);
        }

        internal void ChildRemovedFromList(T view)
        {
            OnRemoved(view);
            TrackChild(view, false);
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).SwapContent((View)o, (View)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal void SwapContent(View oldView, View newView)
        {
            RemoveLogical(oldView);
            AddLogical(newView);
            InvalidateLayout();
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);

        internal override Thickness DefaultPadding => new Thickness(20);
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0.0);
        static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0.0);
        static readonly BindablePropertyKey ContentSizePropertyKey = BindableProperty.CreateReadOnly(nameof(ContentSize), typeof(Size), typeof(ScrollView), default(Size));
        public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;
        public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;
        public static readonly BindableProperty ContentSizeProperty = ContentSizePropertyKey.BindableProperty;

        View content;

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public View Content
        {
            get => content;
            set
            {
                if (content == value) return;
                OnPropertyChanging();
                RemoveLogical(content);
                content = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX => (double)GetValue(ScrollXProperty);
        public double ScrollY => (double)GetValue(ScrollYProperty);
        public Size ContentSize => (Size)GetValue(ContentSizeProperty);

        bool Horizontal => Orientation == ScrollOrientation.Horizontal || Orientation == ScrollOrientation.Both;
        bool Vertical => Orientation == ScrollOrientation.Vertical || Orientation == ScrollOrientation.Both;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (content == null || !content.IsVisible) return;
            Size req = content.Measure(Horizontal ? double.PositiveInfinity : width, Vertical ? double.PositiveInfinity : height, MeasureFlags.IncludeMargins).Request;
            var size = new Size(Horizontal ? Math.Max(width, req.Width) : width, Vertical ? Math.Max(height, req.Height) : height);
            LayoutChildIntoBoundingRegion(content, new Rectangle(new Point(x, y), size));
            SetValue(ContentSizePropertyKey, size);
        }

        public void SetScrolledPosition(double x, double y)
        {
            if (ScrollX == x && ScrollY == y) return;
            SetValue(ScrollXPropertyKey, x);
            SetValue(ScrollYPropertyKey, y);
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetScrolledPosition(x, y);
            return Task.CompletedTask;
        }

        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            double x = 0, y = 0;
            for (Element e = element; e != null && e != this && e != content; e = e.Parent)
                if (e is VisualElement ve) { x += ve.X; y += ve.Y; }
            return ScrollToAsync(Horizontal ? x : ScrollX, Vertical ? y : ScrollY, animated);
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        bool Vertical => Orientation == StackOrientation.Vertical;

        Size Stack(double width, double height, List<View> kids, List<double> sizes)
        {
            double along = 0, across = 0;
            foreach (View v in kids)
            {
                Size r = Vertical ? v.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request : v.Measure(double.PositiveInfinity, height, MeasureFlags.IncludeMargins).Request;
                sizes?.Add(Vertical ? r.Height : r.Width);
                along += Vertical ? r.Height : r.Width;
                across = Math.Max(across, Vertical ? r.Width : r.Height);
            }
            along += Math.Max(0, kids.Count - 1) * Spacing;
            return Vertical ? new Size(across, along) : new Size(along, across);
        }

        internal override Size MeasureChildren(double width, double height) => Stack(width, height, VisibleViews.ToList(), null);

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var kids = VisibleViews.ToList();
            var sizes = new List<double>();
            Size total = Stack(width, height, kids, sizes);
            double extra = (Vertical ? height - total.Height : width - total.Width);
            int expanders = kids.Count(k => Vertical ? k.VerticalOptions.Expands : k.HorizontalOptions.Expands);
            double pos = Vertical ? y : x;
            for (int i = 0; i < kids.Count; i++)
            {
                bool expands = Vertical ? kids[i].VerticalOptions.Expands : kids[i].HorizontalOptions.Expands;
                double s = sizes[i] + (extra > 0 && expands ? extra / expanders : 0);
                LayoutChildIntoBoundingRegion(kids[i], Vertical ? new Rectangle(x, pos, width, s) : new Rectangle(pos, y, s, height));
                pos += s + Spacing;
            }
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : Collection<T> where T : BindableObject { }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public sealed class RowDefinitionCollectionTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            var c = new RowDefinitionCollection();
            foreach (string s in value.Split(',')) c.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(s) });
            return c;
        }
    }

    public sealed class ColumnDefinitionCollectionTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value)
        {
            var c = new ColumnDefinitionCollection();
            foreach (string s in value.Split(',')) c.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(s) });
            return c;
        }
    }

    public partial class Grid : Layout<View>
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddHorizontal(IEnumerable<View> views);
            void AddHorizontal(View view);
            void AddVertical(IEnumerable<View> views);
            void AddVertical(View view);
        }

        sealed class GridList : Collection<View>, IGridList<View>
        {
            public GridList(IList<View> list) : base(list) { }
            public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRow(view, top);
                SetRowSpan(view, Math.Max(1, bottom - top));
                Add(view);
            }
            public void AddHorizontal(IEnumerable<View> views) { foreach (View v in views) AddHorizontal(v); }
            public void AddHorizontal(View view) => Add(view, Count == 0 ? 0 : this.Max(v => GetColumn(v) + GetColumnSpan(v)), 0);
            public void AddVertical(IEnumerable<View> views) { foreach (View v in views) AddVertical(v); }
            public void AddVertical(View view) => Add(view, 0, Count == 0 ? 0 : this.Max(v => GetRow(v) + GetRowSpan(v)));
        }
    }

    public partial class Grid
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        GridList gridList;

        public new IGridList<View> Children => gridList ??= new GridList(base.Children);
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        double[] Tracks(bool cols, double available, List<View> kids, double other)
        {
            int n = Math.Max(1, Math.Max(cols ? ColumnDefinitions.Count : RowDefinitions.Count,
                kids.Count == 0 ? 0 : kids.Max(k => cols ? GetColumn(k) + GetColumnSpan(k) : GetRow(k) + GetRowSpan(k))));
            double spacing = cols ? ColumnSpacing : RowSpacing;
            var lengths = Enumerable.Range(0, n).Select(i => cols ? (i < ColumnDefinitions.Count ? ColumnDefinitions[i].Width : GridLength.Star)
                : (i < RowDefinitions.Count ? RowDefinitions[i].Height : GridLength.Star)).ToArray();
            var sizes = new double[n];
            bool infinite = double.IsInfinity(available);
            for (int i = 0; i < n; i++)
            {
                if (lengths[i].IsAbsolute) { sizes[i] = lengths[i].Value; continue; }
                if (lengths[i].IsStar && !infinite) continue;
                foreach (View k in kids.Where(k => (cols ? GetColumn(k) : GetRow(k)) == i && (cols ? GetColumnSpan(k) : GetRowSpan(k)) == 1))
                {
                    Size r = cols ? k.Measure(double.PositiveInfinity, other, MeasureFlags.IncludeMargins).Request : k.Measure(other, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                    sizes[i] = Math.Max(sizes[i], (cols ? r.Width : r.Height) / (lengths[i].IsStar ? lengths[i].Value : 1));
                }
            }
            if (!infinite)
            {
                double stars = lengths.Where(l => l.IsStar).Sum(l => l.Value);
                double rest = Math.Max(0, available - spacing * (n - 1) - Enumerable.Range(0, n).Where(i => !lengths[i].IsStar).Sum(i => sizes[i]));
                for (int i = 0; i < n; i++) if (lengths[i].IsStar) sizes[i] = stars > 0 ? rest * lengths[i].Value / stars : 0;
            }
            else
            {
                double unit = Enumerable.Range(0, n).Where(i => lengths[i].IsStar).Select(i => sizes[i]).DefaultIfEmpty(0).Max();
                for (int i = 0; i < n; i++) if (lengths[i].IsStar) sizes[i] = unit * lengths[i].Value;
            }
            return sizes;
        }

        internal override Size MeasureChildren(double width, double height)
        {
            var kids = VisibleViews.ToList();
            double[] c = Tracks(true, width, kids, height), r = Tracks(false, height, kids, width);
            return new Size(c.Sum() + ColumnSpacing * (c.Length - 1), r.Sum() + RowSpacing * (r.Length - 1));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var kids = VisibleViews.ToList();
            double[] c = Tracks(true, width, kids, height), r = Tracks(false, height, kids, width);
            foreach (View k in kids)
            {
                int col = Math.Min(GetColumn(k), c.Length - 1), row = Math.Min(GetRow(k), r.Length - 1);
                int cs = Math.Min(GetColumnSpan(k), c.Length - col), rs = Math.Min(GetRowSpan(k), r.Length - row);
                double cx = x + c.Take(col).Sum() + col * ColumnSpacing, cy = y + r.Take(row).Sum() + row * RowSpacing;
                double cw = c.Skip(col).Take(cs).Sum() + (cs - 1) * ColumnSpacing, ch = r.Skip(row).Take(rs).Sum() + (rs - 1) * RowSpacing;
                LayoutChildIntoBoundingRegion(k, new Rectangle(cx, cy, cw, ch));
            }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
            void Add(View view, Point position);
        }

        sealed class AbsoluteList : Collection<View>, IAbsoluteList<View>
        {
            public AbsoluteList(IList<View> list) : base(list) { }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }
            public void Add(View view, Point position) => Add(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize));
        }

        AbsoluteList absoluteList;
        public new IAbsoluteList<View> Children => absoluteList ??= new AbsoluteList(base.Children);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        Rectangle Place(View child, double width, double height)
        {
            Rectangle b = GetLayoutBounds(child);
            AbsoluteLayoutFlags f = GetLayoutFlags(child);
            bool pw = (f & AbsoluteLayoutFlags.WidthProportional) != 0, ph = (f & AbsoluteLayoutFlags.HeightProportional) != 0;
            Size req = (!pw && b.Width < 0) || (!ph && b.Height < 0) ? child.Measure(width, height, MeasureFlags.IncludeMargins).Request : Size.Zero;
            double w = pw ? b.Width * width : b.Width < 0 ? req.Width : b.Width;
            double h = ph ? b.Height * height : b.Height < 0 ? req.Height : b.Height;
            double x = (f & AbsoluteLayoutFlags.XProportional) != 0 ? (width - w) * b.X : b.X;
            double y = (f & AbsoluteLayoutFlags.YProportional) != 0 ? (height - h) * b.Y : b.Y;
            return new Rectangle(x, y, w, h);
        }

        internal override Size MeasureChildren(double width, double height)
        {
            double w = 0, h = 0;
            foreach (View v in VisibleViews)
            {
                Rectangle r = Place(v, double.IsInfinity(width) ? 0 : width, double.IsInfinity(height) ? 0 : height);
                w = Math.Max(w, r.Right);
                h = Math.Max(h, r.Bottom);
            }
            return new Size(w, h);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (View v in VisibleViews) LayoutChildIntoBoundingRegion(v, Place(v, width, height).Offset(x, y));
        }
    }
}
