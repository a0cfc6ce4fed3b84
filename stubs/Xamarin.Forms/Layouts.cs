// Stand-in for Xamarin.Forms: layouts (Layout, Layout<T>, ContentView, Frame, ScrollView, StackLayout, Grid, AbsoluteLayout), their children and attached properties; no measuring.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public class ChildCollection<T> : Collection<T> where T : View
    {
        readonly Layout<T> owner;
        internal ChildCollection(Layout<T> owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            owner.InsertLogical(index, item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            owner.RemoveLogical(item);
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
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        /// <summary>
        /// This stub has no layout pass, so nothing calls these hooks and children are never
        /// measured or placed. In Xamarin.Forms, LayoutChildren is abstract and positions the
        /// children, and the ShouldInvalidate hooks decide whether adding or removing a child
        /// triggers a new layout.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void OnChildMeasureInvalidated() { }
        protected virtual bool ShouldInvalidateOnChildAdded(View child) => true;
        protected virtual bool ShouldInvalidateOnChildRemoved(View child) => true;
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ChildCollection<T> children;

        protected Layout() { children = new ChildCollection<T>(this); }

        public IList<T> Children => children;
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
        }
    }

    /// <summary>
    /// Padding stays at its zero default here, while a Xamarin.Forms Frame defaults to a padding of
    /// 20 on each side.
    /// </summary>
    public class Frame : ContentView { }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0.0);
        public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;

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

        /// <summary>
        /// Nothing writes ScrollYPropertyKey in this stub, so ScrollY stays 0 and Scrolled is never
        /// raised. In Xamarin.Forms, the platform renderer updates the scroll position and raises
        /// Scrolled as the view scrolls.
        /// </summary>
        public double ScrollY => (double)GetValue(ScrollYProperty);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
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

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public partial class Grid : Layout<View>
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        sealed class GridList : Collection<View>, IGridList<View>
        {
            public GridList(IList<View> list) : base(list) { }
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }
        }
    }

    public partial class Grid
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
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

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }
}
