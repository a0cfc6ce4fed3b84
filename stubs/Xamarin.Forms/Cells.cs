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
        internal ElementTemplate() { }
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            object content = LoadTemplate();
            Configure(content);
            return content;
        }

        internal virtual void Configure(object content) { }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding) => Bindings[property] = binding ?? throw new ArgumentNullException(nameof(binding));
        public void SetValue(BindableProperty property, object value) => Values[property] = value;

        internal override void Configure(object content)
        {
            if (!(content is BindableObject b)) return;
            foreach (var kv in Values) b.SetValue(kv.Key, kv.Value);
            foreach (var kv in Bindings) b.SetBinding(kv.Key, kv.Value);
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            DataTemplate t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public void Activate()
        {
            if (!IsEnabled) return;
            ICommand cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            OnClicked();
        }

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToolbarItem : MenuItem { }

    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        readonly ObservableCollection<MenuItem> contextActions = new ObservableCollection<MenuItem>();
        double height = -1;

        protected Cell()
        {
            contextActions.CollectionChanged += (s, e) =>
            {
                foreach (MenuItem m in e.OldItems?.Cast<MenuItem>() ?? Enumerable.Empty<MenuItem>()) Detach(m);
                foreach (MenuItem m in e.NewItems?.Cast<MenuItem>() ?? Enumerable.Empty<MenuItem>()) Attach(m);
                OnPropertyChanged(nameof(HasContextActions));
            };
        }

        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public IList<MenuItem> ContextActions => contextActions;
        public bool HasContextActions => contextActions.Count > 0 && IsEnabled;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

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

        public double RenderHeight => Height > 0 ? Height : Parent is ListView lv && lv.RowHeight > 0 ? lv.RowHeight : DefaultCellHeight;

        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);

        public void SendTapped() => OnTapped();
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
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

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (IsEnabled && Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : View
    {
        static BindableProperty P<T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(ListView), def, mode, propertyChanged: changed);

        public static readonly BindableProperty ItemsSourceProperty = P<IEnumerable>(nameof(ItemsSource), null, changed: (b, o, n) => ((ListView)b).SourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = P<DataTemplate>(nameof(ItemTemplate), null, changed: (b, o, n) => ((ListView)b).Rebuild(false));
        public static readonly BindableProperty SelectedItemProperty = P<object>(nameof(SelectedItem), null, BindingMode.OneWayToSource, (b, o, n) => ((ListView)b).Selected(n));
        public static readonly BindableProperty SelectionModeProperty = P(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = P(nameof(HasUnevenRows), false);
        public static readonly BindableProperty RowHeightProperty = P(nameof(RowHeight), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = P(nameof(SeparatorVisibility), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = P(nameof(SeparatorColor), Color.Default);
        public static readonly BindableProperty IsGroupingEnabledProperty = P(nameof(IsGroupingEnabled), false, changed: (b, o, n) => ((ListView)b).Rebuild(false));
        public static readonly BindableProperty GroupHeaderTemplateProperty = P<DataTemplate>(nameof(GroupHeaderTemplate), null, changed: (b, o, n) => ((ListView)b).Rebuild(false));
        public static readonly BindableProperty HeaderProperty = P<object>(nameof(Header));
        public static readonly BindableProperty FooterProperty = P<object>(nameof(Footer));
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = P(nameof(IsPullToRefreshEnabled), false);
        public static readonly BindableProperty IsRefreshingProperty = P(nameof(IsRefreshing), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = P<ICommand>(nameof(RefreshCommand));

        readonly List<Cell> cells = new List<Cell>();
        readonly HashSet<Cell> headers = new HashSet<Cell>();
        readonly List<INotifyCollectionChanged> observed = new List<INotifyCollectionChanged>();
        BindingBase groupDisplayBinding;

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;

        public ListViewCachingStrategy CachingStrategy { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

        public BindingBase GroupDisplayBinding
        {
            get => groupDisplayBinding;
            set { groupDisplayBinding = value; Rebuild(false); }
        }

        public IReadOnlyList<Cell> Cells => cells;
        public bool IsGroupHeader(Cell cell) => headers.Contains(cell);
        public IEnumerable<object> Items => cells.Where(c => !headers.Contains(c)).Select(c => c.BindingContext);
        public object ScrolledToItem { get; private set; }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (RefreshCommand != null && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
        }

        public void EndRefresh() => IsRefreshing = false;

        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrolledToItem = item;
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) => ScrolledToItem = item;

        public void NotifyRowTapped(int index, Cell cell = null)
        {
            cell ??= cells[index];
            if (headers.Contains(cell) || !cell.IsEnabled) return;
            object item = cell.BindingContext;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            cell.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(GroupOf(cell), item, ItemIndex(item)));
        }

        object GroupOf(Cell cell)
        {
            if (!IsGroupingEnabled) return ItemsSource;
            object group = null;
            foreach (Cell c in cells)
            {
                if (headers.Contains(c)) group = c.BindingContext;
                if (c == cell) return group;
            }
            return null;
        }

        int ItemIndex(object item) => item == null ? -1 : Items.ToList().IndexOf(item);

        void Selected(object item) => ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, ItemIndex(item)));

        void SourceChanged(IEnumerable oldSource, IEnumerable newSource) => Rebuild(true);

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild(true);

        void Rebuild(bool reuse)
        {
            foreach (var o in observed) o.CollectionChanged -= OnCollectionChanged;
            observed.Clear();
            var oldItems = cells.Where(c => !headers.Contains(c)).ToList();
            var oldHeaders = headers.ToList();
            var previous = cells.ToList();
            cells.Clear();
            headers.Clear();
            IEnumerable source = ItemsSource;
            if (source is INotifyCollectionChanged n) { n.CollectionChanged += OnCollectionChanged; observed.Add(n); }
            if (source != null)
            {
                foreach (object entry in source.Cast<object>().ToList())
                {
                    if (!IsGroupingEnabled)
                    {
                        cells.Add(Take(reuse ? oldItems : null, entry) ?? Make(entry, ItemTemplate, false));
                        continue;
                    }
                    Cell header = Take(reuse ? oldHeaders : null, entry) ?? Make(entry, GroupHeaderTemplate, true);
                    headers.Add(header);
                    cells.Add(header);
                    if (entry is INotifyCollectionChanged gn) { gn.CollectionChanged += OnCollectionChanged; observed.Add(gn); }
                    if (entry is IEnumerable items && !(entry is string))
                        foreach (object item in items.Cast<object>().ToList()) cells.Add(Take(reuse ? oldItems : null, item) ?? Make(item, ItemTemplate, false));
                }
            }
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

        Cell Make(object item, DataTemplate template, bool header)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            object content = template?.CreateContent();
            Cell cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : null);
            if (cell == null)
            {
                var text = new TextCell();
                if (header && GroupDisplayBinding != null) text.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                else text.SetBinding(TextCell.TextProperty, Binding.SelfPath);
                cell = text;
            }
            cell.BindingContext = item;
            return cell;
        }
    }
}
