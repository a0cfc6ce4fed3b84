// Stand-in for Xamarin.Forms: visual elements, views, focus, bounds set by Layout(), gestures and animations that finish at once.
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
        static BindableProperty P<T>(string name, T def, BindableProperty.BindingPropertyChangedDelegate changed = null, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(VisualElement), def, mode, propertyChanged: changed);
        static BindablePropertyKey K(string name, object def) => BindableProperty.CreateReadOnly(name, typeof(double), typeof(VisualElement), def);
        static void Measure(BindableObject b, object o, object n) => ((VisualElement)b).InvalidateMeasure();

        public static readonly BindableProperty StyleProperty = P<Style>(nameof(Style), null, (b, o, n) => ((VisualElement)b).StyleChanged((Style)o, (Style)n));
        public static readonly BindableProperty InputTransparentProperty = P(nameof(InputTransparent), false);
        public static readonly BindableProperty IsEnabledProperty = P(nameof(IsEnabled), true);
        static readonly BindablePropertyKey XPropertyKey = K(nameof(X), 0.0), YPropertyKey = K(nameof(Y), 0.0), WidthPropertyKey = K(nameof(Width), -1.0), HeightPropertyKey = K(nameof(Height), -1.0);
        public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty, YProperty = YPropertyKey.BindableProperty,
            WidthProperty = WidthPropertyKey.BindableProperty, HeightProperty = HeightPropertyKey.BindableProperty;
        public static readonly BindableProperty AnchorXProperty = P(nameof(AnchorX), 0.5), AnchorYProperty = P(nameof(AnchorY), 0.5),
            TranslationXProperty = P(nameof(TranslationX), 0.0), TranslationYProperty = P(nameof(TranslationY), 0.0),
            RotationProperty = P(nameof(Rotation), 0.0), RotationXProperty = P(nameof(RotationX), 0.0), RotationYProperty = P(nameof(RotationY), 0.0),
            ScaleProperty = P(nameof(Scale), 1.0), ScaleXProperty = P(nameof(ScaleX), 1.0), ScaleYProperty = P(nameof(ScaleY), 1.0),
            OpacityProperty = P(nameof(Opacity), 1.0);
        public static readonly BindableProperty IsVisibleProperty = P(nameof(IsVisible), true, Measure);
        public static readonly BindableProperty BackgroundColorProperty = P(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = P(nameof(WidthRequest), -1.0, Measure), HeightRequestProperty = P(nameof(HeightRequest), -1.0, Measure),
            MinimumWidthRequestProperty = P(nameof(MinimumWidthRequest), -1.0, Measure), MinimumHeightRequestProperty = P(nameof(MinimumHeightRequest), -1.0, Measure);
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        static VisualElement focused;
        ResourceDictionary resources;
        INavigation navigation;
        Style implicitStyle;
        int batch;

        public event EventHandler SizeChanged;
        public event EventHandler MeasureInvalidated;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);
        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public bool Batched => batch > 0;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; OnPropertyChanged(); RefreshResources(); }
        }

        internal override ResourceDictionary OwnResources => resources;

        public INavigation Navigation => navigation ??= new NavigationProxy(this);

        void StyleChanged(Style oldStyle, Style newStyle)
        {
            if (oldStyle != null || implicitStyle != null) RemoveStyleValues();
            implicitStyle = null;
            newStyle?.ApplyTo(this);
        }

        internal void RefreshImplicitStyle()
        {
            if (IsSet(StyleProperty)) return;
            Style found = null;
            for (Type t = GetType(); t != null && t != typeof(Element) && found == null; t = t.BaseType)
                if (TryGetResource(t.FullName, out object o) && o is Style s && (t == GetType() || s.ApplyToDerivedTypes)) found = s;
            if (found == implicitStyle) return;
            if (implicitStyle != null) RemoveStyleValues();
            implicitStyle = found;
            found?.ApplyTo(this);
        }

        public void BatchBegin() => batch++;
        public void BatchCommit() => batch = Math.Max(0, batch - 1);

        public bool Focus()
        {
            if (!IsEnabled) return false;
            if (IsFocused) return true;
            if (focused != null && focused != this) focused.Unfocus();
            focused = this;
            SetValue(IsFocusedPropertyKey, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (focused == this) focused = null;
            SetValue(IsFocusedPropertyKey, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            BatchBegin();
            SetValue(XPropertyKey, bounds.X);
            SetValue(YPropertyKey, bounds.Y);
            SetValue(WidthPropertyKey, bounds.Width);
            SetValue(HeightPropertyKey, bounds.Height);
            BatchCommit();
            if (sizeChanged) SizeAllocated(bounds.Width, bounds.Height);
            else if (this is Layout l) l.ForceLayout();
            else (this as Page)?.ForceLayout();
        }

        protected void SizeAllocated(double width, double height)
        {
            OnSizeAllocated(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            if (!IsVisible) return new SizeRequest(Size.Zero);
            SizeRequest r = OnMeasure(widthConstraint, heightConstraint);
            double w = WidthRequest >= 0 ? WidthRequest : r.Request.Width, h = HeightRequest >= 0 ? HeightRequest : r.Request.Height;
            if (flags == MeasureFlags.IncludeMargins && this is View v)
            {
                w += v.Margin.HorizontalThickness;
                h += v.Margin.VerticalThickness;
            }
            return new SizeRequest(new Size(w, h), new Size(MinimumWidthRequest >= 0 ? MinimumWidthRequest : w, MinimumHeightRequest >= 0 ? MinimumHeightRequest : h));
        }

        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => OnSizeRequest(widthConstraint, heightConstraint);

        protected virtual SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

        internal static Size TextSize(string text, double fontSize, double widthConstraint)
        {
            string[] lines = (text ?? "").Split('\n');
            double charW = fontSize * 0.55, lineH = fontSize * 1.3, w = 0, count = 0;
            foreach (string line in lines)
            {
                double lw = line.Length * charW;
                int wraps = double.IsInfinity(widthConstraint) || widthConstraint <= 0 || lw <= widthConstraint ? 1 : (int)Math.Ceiling(lw / widthConstraint);
                w = Math.Max(w, Math.Min(lw, widthConstraint > 0 ? widthConstraint : lw));
                count += wraps;
            }
            return new Size(Math.Ceiling(w), Math.Ceiling(count * lineH));
        }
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

    public class Easing
    {
        readonly Func<double, double> easingFunc;
        public Easing(Func<double, double> easingFunc) { this.easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc)); }
        public double Ease(double v) => easingFunc(v);
        public static implicit operator Easing(Func<double, double> func) => new Easing(func);
        public static readonly Easing Linear = new Easing(x => x), SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2)), SinOut = new Easing(x => Math.Sin(x * Math.PI / 2)),
            SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + .5), CubicIn = new Easing(x => x * x * x), CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
    }

    public static class ViewExtensions
    {
        static Task<bool> Done => Task.FromResult(true);
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) { view.TranslationX = x; view.TranslationY = y; return Done; }
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done; }
        public static Task<bool> ScaleXTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleX = scale; return Done; }
        public static Task<bool> ScaleYTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleY = scale; return Done; }
        public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null) => view.ScaleTo(view.Scale + dscale);
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done; }
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.Rotation = rotation; return Done; }
        public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null) => view.RotateTo(view.Rotation + drotation);
        public static Task<bool> RotateXTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.RotationX = rotation; return Done; }
        public static Task<bool> RotateYTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.RotationY = rotation; return Done; }
        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null) { view.Layout(bounds); return Done; }
        public static void CancelAnimations(this VisualElement view) { }
    }
}
