// Stand-in for Xamarin.Forms: pages, modal and stack navigation, and alerts handed to the platform through MessagingCenter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    internal sealed class NavigationProxy : INavigation
    {
        static readonly List<Page> orphanModals = new List<Page>();
        readonly VisualElement owner;
        public NavigationProxy(VisualElement owner) { this.owner = owner; }

        NavigationPage Nav
        {
            get
            {
                for (Element e = owner; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np;
                return null;
            }
        }

        NavigationPage RequireNav => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static List<Page> Modals => Application.Current?.Modals ?? orphanModals;
        static Page Top => Modals.Count > 0 ? Modals[Modals.Count - 1] : Application.Current?.MainPage;

        public IReadOnlyList<Page> ModalStack => Modals.ToList();
        public IReadOnlyList<Page> NavigationStack => Nav?.Stack.ToList() ?? new List<Page>();
        public void InsertPageBefore(Page page, Page before) => RequireNav.Insert(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNav.PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNav.PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNav.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public void RemovePage(Page page) => RequireNav.Remove(page);

        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Page below = Top;
            Application app = Application.Current;
            if (app != null) page.Parent = app;
            Modals.Add(page);
            below?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            Page page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            page.SendDisappearing();
            Top?.SendAppearing();
            return Task.FromResult(page);
        }
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";
        public const string BusySetSignalName = "Xamarin.BusySet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness),
            propertyChanged: null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false,
            propertyChanged: (b, o, n) => MessagingCenter.Send((Page)b, BusySetSignalName, (bool)n));

        bool hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>();
        public bool HasAppeared => hasAppeared;

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(this, ActionSheetSignalName, args);
            return args.Result.Task;
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public void SendAppearing()
        {
            if (hasAppeared) return;
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            (this as NavigationPage)?.CurrentPage?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!hasAppeared) return;
            (this as NavigationPage)?.CurrentPage?.SendDisappearing();
            hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                page.RemoveLogical((Element)o);
                page.AddLogical((Element)n);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public Page CurrentPage => Stack.LastOrDefault();
        public Page RootPage => Stack.FirstOrDefault();
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        void Push(Page page)
        {
            Stack.Add(page);
            AddLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            Page old = CurrentPage;
            Push(page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.FromResult<Page>(null);
            Page page = CurrentPage;
            Stack.RemoveAt(Stack.Count - 1);
            page.SendDisappearing();
            RemoveLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public async Task PopToRootAsync(bool animated)
        {
            while (Stack.Count > 1) await PopAsync(animated);
        }

        internal void Insert(Page page, Page before)
        {
            int i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the navigation stack");
            Stack.Insert(i, page);
            AddLogical(page);
        }

        internal void Remove(Page page)
        {
            if (page == CurrentPage) { PopAsync(false); return; }
            if (Stack.Remove(page)) RemoveLogical(page);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Result = new TaskCompletionSource<bool>();
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; }
        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
            Result = new TaskCompletionSource<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; }
        public void SetResult(string result) => Result.TrySetResult(result);
    }
}
