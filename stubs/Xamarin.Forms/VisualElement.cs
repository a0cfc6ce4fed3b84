// Stand-in for Xamarin.Forms: visual elements, views, bounds set by Layout(), gestures.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element
    {
        static BindableProperty P<T>(string name, T def, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(VisualElement), def, propertyChanged: changed);
        static BindablePropertyKey K(string name, object def) => BindableProperty.CreateReadOnly(name, typeof(double), typeof(VisualElement), def);

        public static readonly BindableProperty StyleProperty = P<Style>(nameof(Style), null, (b, o, n) => ((VisualElement)b).StyleChanged((Style)o, (Style)n));
        public static readonly BindableProperty InputTransparentProperty = P(nameof(InputTransparent), false);
        public static readonly BindableProperty IsEnabledProperty = P(nameof(IsEnabled), true);
        static readonly BindablePropertyKey XPropertyKey = K(nameof(X), 0.0), YPropertyKey = K(nameof(Y), 0.0), WidthPropertyKey = K(nameof(Width), -1.0), HeightPropertyKey = K(nameof(Height), -1.0);
        public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty, YProperty = YPropertyKey.BindableProperty,
            WidthProperty = WidthPropertyKey.BindableProperty, HeightProperty = HeightPropertyKey.BindableProperty;
        public static readonly BindableProperty RotationXProperty = P(nameof(RotationX), 0.0);
        public static readonly BindableProperty IsVisibleProperty = P(nameof(IsVisible), true);
        public static readonly BindableProperty BackgroundColorProperty = P(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = P(nameof(WidthRequest), -1.0), HeightRequestProperty = P(nameof(HeightRequest), -1.0);

        ResourceDictionary resources;
        INavigation navigation;

        public event EventHandler<FocusEventArgs> Unfocused;

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; OnPropertyChanged(); }
        }

        internal override ResourceDictionary OwnResources => resources;

        public INavigation Navigation => navigation ??= new NavigationProxy();

        void StyleChanged(Style oldStyle, Style newStyle)
        {
            if (oldStyle != null) RemoveStyleValues();
            newStyle?.ApplyTo(this);
        }

        /// <summary>
        /// Both methods do nothing in this stub. In Xamarin.Forms, BatchBegin and BatchCommit count
        /// nested batches, and the commit raises BatchCommitted when the count returns to zero.
        /// </summary>
        public void BatchBegin() { }
        public void BatchCommit() { }

        /// <summary>
        /// This stub raises Unfocused at once, even when the element has no focus. In
        /// Xamarin.Forms, Unfocus does nothing unless the element is focused, and otherwise only
        /// asks the platform to drop focus; the platform then raises Unfocused.
        /// </summary>
        public void Unfocus() => Unfocused?.Invoke(this, new FocusEventArgs(this, false));

        /// <summary>
        /// This stub only stores X, Y, Width and Height. In Xamarin.Forms, Layout also reports the
        /// new size through OnSizeAllocated and raises SizeChanged.
        /// </summary>
        public void Layout(Rectangle bounds)
        {
            SetValue(XPropertyKey, bounds.X);
            SetValue(YPropertyKey, bounds.Y);
            SetValue(WidthPropertyKey, bounds.Width);
            SetValue(HeightPropertyKey, bounds.Height);
        }

        protected virtual SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> gestures = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestures.CollectionChanged += (s, e) =>
            {
                foreach (var g in e.OldItems?.OfType<Element>() ?? Enumerable.Empty<Element>()) Detach(g);
                foreach (var g in e.NewItems?.OfType<Element>() ?? Enumerable.Empty<Element>()) Attach(g);
            };
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestures;
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            ICommand cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }
}
