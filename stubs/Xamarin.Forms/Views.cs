// Stand-in for Xamarin.Forms: the controls (Label, Button, ImageButton, Entry, Image, BoxView, ActivityIndicator, ProgressBar, Switch, Slider, WebView) and image sources.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    internal static class Props
    {
        public static BindableProperty Create<TOwner, T>(string name, T def = default, BindingMode mode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate changed = null, BindableProperty.CoerceValueDelegate coerce = null) =>
            BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed, coerceValue: coerce);
        public static BindableProperty FontSize<TOwner>() => BindableProperty.Create("FontSize", typeof(double), typeof(TOwner), -1.0,
            defaultValueCreator: b => Device.GetNamedSize(NamedSize.Default, (Element)b));
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = Props.Create<Label, string>(nameof(Text), null);
        public static readonly BindableProperty TextColorProperty = Props.Create<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Props.FontSize<Label>();
        public static readonly BindableProperty FontFamilyProperty = Props.Create<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Props.Create<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Props.Create<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Props.Create<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = Props.Create<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = Props.Create<Label, int>(nameof(MaxLines), -1);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = Props.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Props.Create<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Props.FontSize<Button>();
        public static readonly BindableProperty FontFamilyProperty = Props.Create<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Props.Create<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty BorderColorProperty = Props.Create<Button, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = Props.Create<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty ImageSourceProperty = Props.Create<Button, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty CommandProperty = Props.Create<Button, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Props.Create<Button, object>(nameof(CommandParameter));

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public void SendClicked()
        {
            if (!IsEnabled || (Command != null && !Command.CanExecute(CommandParameter))) return;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = Props.Create<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Props.Create<ImageButton, Aspect>(nameof(Aspect));
        public static readonly BindableProperty CommandProperty = Props.Create<ImageButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Props.Create<ImageButton, object>(nameof(CommandParameter));

        public event EventHandler Clicked;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public void SendClicked()
        {
            if (!IsEnabled || (Command != null && !Command.CanExecute(CommandParameter))) return;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = Props.Create<InputView, string>(nameof(Text), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty KeyboardProperty = Props.Create<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = Props.Create<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = Props.Create<InputView, bool>(nameof(IsReadOnly));
        public static readonly BindableProperty PlaceholderProperty = Props.Create<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = Props.Create<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Props.Create<InputView, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Props.FontSize<InputView>();
        public static readonly BindableProperty FontFamilyProperty = Props.Create<InputView, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = Props.Create<InputView, FontAttributes>(nameof(FontAttributes));

        internal InputView() { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Props.Create<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Props.Create<Entry, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Props.Create<Entry, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);

        public event EventHandler Completed;

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public void SendCompleted()
        {
            if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = Props.Create<Image, ImageSource>(nameof(Source), null);
        public static readonly BindableProperty AspectProperty = Props.Create<Image, Aspect>(nameof(Aspect));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Props.Create<BoxView, Color>(nameof(Color), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = Props.Create<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = Props.Create<ActivityIndicator, Color>(nameof(Color), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = Props.Create<ProgressBar, double>(nameof(Progress), 0.0, coerce: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty ProgressColorProperty = Props.Create<ProgressBar, Color>(nameof(ProgressColor), Color.Default);
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = Props.Create<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty OnColorProperty = Props.Create<Switch, Color>(nameof(OnColor), Color.Default);
        public static readonly BindableProperty ThumbColorProperty = Props.Create<Switch, Color>(nameof(ThumbColor), Color.Default);
        public event EventHandler<ToggledEventArgs> Toggled;
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class Slider : View
    {
        public static readonly BindableProperty MinimumProperty = Props.Create<Slider, double>(nameof(Minimum), 0.0, changed: (b, o, n) => ((Slider)b).Clamp());
        public static readonly BindableProperty MaximumProperty = Props.Create<Slider, double>(nameof(Maximum), 1.0, changed: (b, o, n) => ((Slider)b).Clamp());
        public static readonly BindableProperty ValueProperty = Props.Create<Slider, double>(nameof(Value), 0.0, BindingMode.TwoWay,
            (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)),
            (b, v) => Math.Min(((Slider)b).Maximum, Math.Max(((Slider)b).Minimum, (double)v)));
        public static readonly BindableProperty MinimumTrackColorProperty = Props.Create<Slider, Color>(nameof(MinimumTrackColor), Color.Default);
        public static readonly BindableProperty MaximumTrackColorProperty = Props.Create<Slider, Color>(nameof(MaximumTrackColor), Color.Default);
        public static readonly BindableProperty ThumbColorProperty = Props.Create<Slider, Color>(nameof(ThumbColor), Color.Default);

        public Slider() { }
        public Slider(double min, double max, double val) { Maximum = max; Minimum = min; Value = val; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color MinimumTrackColor { get => (Color)GetValue(MinimumTrackColorProperty); set => SetValue(MinimumTrackColorProperty, value); }
        public Color MaximumTrackColor { get => (Color)GetValue(MaximumTrackColorProperty); set => SetValue(MaximumTrackColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }

        void Clamp()
        {
            double v = Value, c = Math.Min(Maximum, Math.Max(Minimum, v));
            if (c != v) Value = c;
        }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) { NavigationEvent = navigationEvent; Source = source; Url = url; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) { Result = result; }
        public WebNavigationResult Result { get; }
    }

    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public sealed class WebViewSourceTypeConverter : StringTypeConverter
    {
        protected override object Parse(string value) => new UrlWebViewSource { Url = value };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = Props.Create<UrlWebViewSource, string>(nameof(Url));
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = Props.Create<HtmlWebViewSource, string>(nameof(Html));
        public static readonly BindableProperty BaseUrlProperty = Props.Create<HtmlWebViewSource, string>(nameof(BaseUrl));
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = Props.Create<WebView, WebViewSource>(nameof(Source));
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public bool SendNavigating(string url, WebNavigationEvent navigationEvent = WebNavigationEvent.NewPage)
        {
            var source = new UrlWebViewSource { Url = url };
            var args = new WebNavigatingEventArgs(navigationEvent, source, url);
            Navigating?.Invoke(this, args);
            if (!args.Cancel) Navigated?.Invoke(this, new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
            return args.Cancel;
        }
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => uri.IsAbsoluteUri ? new UriImageSource { Uri = uri } : throw new ArgumentException("uri is relative");
        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    public sealed class ImageSourceConverter : StringTypeConverter
    {
        protected override object Parse(string value) => (ImageSource)value;
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = Props.Create<FileImageSource, string>(nameof(File));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = Props.Create<UriImageSource, Uri>(nameof(Uri));
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public bool CachingEnabled { get; set; } = true;
        public override bool IsEmpty => Uri == null;
        public override string ToString() => "Uri: " + Uri;
    }
}
