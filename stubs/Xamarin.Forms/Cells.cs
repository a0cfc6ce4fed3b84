// Stand-in for Xamarin.Forms: templates, cells, menu items and ListView (one cell per item, kept in step with the items source).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return LoadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
    }

    public abstract class Cell : Element
    {
        double height = -1;

        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();

        public double Height
        {
            get => height;
            set
            {
                if (height == value) return;
                OnPropertyChanging();
                height = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing in this stub, and no Tapped event exists here, whereas Xamarin.Forms raises
        /// the cell's Tapped event from OnTapped.
        /// </summary>
        protected virtual void OnTapped() { }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                if (view == value) return;
                OnPropertyChanging();
                RemoveLogical(view);
                view = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ListView : View
    {
        static BindableProperty P<T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(ListView), def, mode, propertyChanged: changed);

        public static readonly BindableProperty ItemsSourceProperty = P<IEnumerable>(nameof(ItemsSource), null, changed: (b, o, n) => ((ListView)b).Rebuild(true));
        public static readonly BindableProperty ItemTemplateProperty = P<DataTemplate>(nameof(ItemTemplate), null, changed: (b, o, n) => ((ListView)b).Rebuild(false));
        public static readonly BindableProperty SelectedItemProperty = P<object>(nameof(SelectedItem), null, BindingMode.OneWayToSource, (b, o, n) => ((ListView)b).Selected(n));
        public static readonly BindableProperty HasUnevenRowsProperty = P(nameof(HasUnevenRows), false);

        readonly List<Cell> cells = new List<Cell>();
        INotifyCollectionChanged observed;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }

        public IReadOnlyList<Cell> Cells => cells;
        public IEnumerable<object> Items => cells.Select(c => c.BindingContext);

        /// <summary>
        /// These three do nothing in this stub. In Xamarin.Forms, BeginRefresh and EndRefresh turn
        /// IsRefreshing on and off, and ScrollTo asks the platform list to scroll to the item.
        /// </summary>
        public void BeginRefresh() { }
        public void EndRefresh() { }
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        void Selected(object item) => ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : Items.ToList().IndexOf(item)));

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild(true);

        /// <summary>
        /// Every source or collection change rebuilds the whole cell list at once and reuses old
        /// cells whose item still matches. Xamarin.Forms instead creates cells through its
        /// templated items list and applies each change incrementally.
        /// </summary>
        void Rebuild(bool reuse)
        {
            if (observed != null) observed.CollectionChanged -= OnCollectionChanged;
            var previous = cells.ToList();
            cells.Clear();
            IEnumerable source = ItemsSource;
            observed = source as INotifyCollectionChanged;
            if (observed != null) observed.CollectionChanged += OnCollectionChanged;
            if (source != null)
                foreach (object entry in source.Cast<object>().ToList())
                    cells.Add(Take(reuse ? previous : null, entry) ?? Make(entry));
            foreach (Cell c in previous.Where(c => !cells.Contains(c))) RemoveLogical(c);
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].Parent != this) InsertLogical(i, cells[i]);
                else MoveLogical(cells[i], i);
            }
        }

        static Cell Take(List<Cell> pool, object item)
        {
            if (pool == null) return null;
            int i = pool.FindIndex(c => ReferenceEquals(c.BindingContext, item) || (item != null && !item.GetType().IsClass && item.Equals(c.BindingContext))
                || (item is string && Equals(item, c.BindingContext)));
            if (i < 0) return null;
            Cell cell = pool[i];
            pool.RemoveAt(i);
            return cell;
        }

        Cell Make(object item)
        {
            // With no ItemTemplate, this gives a ViewCell whose View is null, whereas
            // Xamarin.Forms falls back to a TextCell that shows the item's ToString().
            object content = ItemTemplate?.CreateContent();
            Cell cell = content as Cell ?? new ViewCell { View = content as View };
            cell.BindingContext = item;
            return cell;
        }
    }
}
