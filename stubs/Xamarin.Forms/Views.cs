// Stand-in for Xamarin.Forms: the controls (Label, Button, Entry, Image, ActivityIndicator, ProgressBar, WebView) and image sources.
using System;
using System.ComponentModel;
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
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Props.Create<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Props.Create<Label, TextAlignment>(nameof(VerticalTextAlignment));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = Props.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty CommandProperty = Props.Create<Button, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Props.Create<Button, object>(nameof(CommandParameter));

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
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
        public static readonly BindableProperty PlaceholderProperty = Props.Create<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty TextColorProperty = Props.Create<InputView, Color>(nameof(TextColor), Color.Default);

        internal InputView() { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public class Entry : InputView { }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = Props.Create<Image, ImageSource>(nameof(Source), null);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = Props.Create<ActivityIndicator, bool>(nameof(IsRunning));
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = Props.Create<ProgressBar, double>(nameof(Progress), 0.0, coerce: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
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

    public abstract class WebViewSource : BindableObject { }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = Props.Create<UrlWebViewSource, string>(nameof(Url));
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = Props.Create<HtmlWebViewSource, string>(nameof(Html));
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = Props.Create<WebView, WebViewSource>(nameof(Source));
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>
        /// This only raises Navigating and reports whether a handler set Cancel. Nothing is loaded
        /// here, whatever Cancel says.
        /// </summary>
        public bool SendNavigating(string url, WebNavigationEvent navigationEvent = WebNavigationEvent.NewPage)
        {
            var args = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            Navigating?.Invoke(this, args);
            return args.Cancel;
        }
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => uri.IsAbsoluteUri ? new UriImageSource { Uri = uri } : throw new ArgumentException("uri is relative");
        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed class ImageSourceConverter : StringTypeConverter
    {
        protected override object Parse(string value) => (ImageSource)value;
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = Props.Create<FileImageSource, string>(nameof(File));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = Props.Create<UriImageSource, Uri>(nameof(Uri));
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
    }
}
