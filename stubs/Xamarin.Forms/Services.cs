// Stand-in for Xamarin.Forms: Device, DependencyService, MessagingCenter, Command and the export attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This is settable, and it stays Android until changed. In Xamarin.Forms it is read-only
        /// and reports the running platform.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static void OpenUri(Uri uri)
        {
            // The URI is only recorded and nothing is opened. Xamarin.Forms hands it to the
            // platform to open.
            lock (OpenedUris) OpenedUris.Add(uri);
        }

        /// <summary>
        /// The action runs at once on the calling thread, whereas Xamarin.Forms queues it for the
        /// main thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            // The sizes here are fixed numbers. Xamarin.Forms asks the platform, so its values
            // differ by device and platform.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (gate)
            {
                Type impl = Find(typeof(T));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl, true);
                if (!instances.TryGetValue(impl, out object instance)) instances[impl] = instance = Activator.CreateInstance(impl, true);
                return (T)instance;
            }
        }

        static Type Find(Type contract)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !scanned.Add(asm)) continue;
                implementors.AddRange(asm.GetCustomAttributes<DependencyAttribute>().Select(a => a.Implementor).Where(i => i != null));
            }
            return implementors.FirstOrDefault(contract.IsAssignableFrom);
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public string Message;
            public Type Sender, Args;
            public object Subscriber, Source;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (subscriptions)
                subscriptions.Add(new Subscription { Message = message, Sender = sender, Args = args, Subscriber = subscriber, Source = source, Callback = callback });
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == sender && s.Args == args);
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Subscription[] targets;
            lock (subscriptions) targets = subscriptions.Where(s => s.Message == message && s.Sender == senderType && s.Args == argsType).ToArray();
            foreach (Subscription s in targets)
            {
                bool live;
                lock (subscriptions) live = subscriptions.Contains(s);
                if (live && (s.Source == null || s.Source == sender)) s.Callback(sender, args);
            }
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        public static void ClearSubscribers()
        {
            lock (subscriptions) subscriptions.Clear();
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute(parameter);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public abstract class HandlerAttribute : Attribute
    {
        protected HandlerAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }

    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
}
