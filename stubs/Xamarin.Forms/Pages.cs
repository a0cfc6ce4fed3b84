// Stand-in for Xamarin.Forms: pages, modal navigation, and alerts handed to the platform through MessagingCenter.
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
        Task<Page> PopModalAsync();
        Task PushModalAsync(Page page);
    }

    internal sealed class NavigationProxy : INavigation
    {
        static readonly List<Page> orphanModals = new List<Page>();
        static List<Page> Modals => Application.Current?.Modals ?? orphanModals;
        static Page Top => Modals.Count > 0 ? Modals[Modals.Count - 1] : Application.Current?.MainPage;

        public IReadOnlyList<Page> ModalStack => Modals.ToList();

        public Task PushModalAsync(Page page)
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

        public Task<Page> PopModalAsync()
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

        bool hasAppeared;

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        /// <summary>
        /// Only OnAppearing runs, and only once until SendDisappearing. Xamarin.Forms also raises
        /// the Appearing event and notifies child pages.
        /// </summary>
        public void SendAppearing()
        {
            if (hasAppeared) return;
            hasAppeared = true;
            OnAppearing();
        }

        public void SendDisappearing()
        {
            if (!hasAppeared) return;
            hasAppeared = false;
            OnDisappearing();
        }

        /// <summary>
        /// The body is empty, so no child is positioned. In Xamarin.Forms the page lays out its
        /// children in the given area.
        /// </summary>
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

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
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
}
