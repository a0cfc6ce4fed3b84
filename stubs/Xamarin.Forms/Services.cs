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
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        static readonly List<(TimeSpan Interval, Func<bool> Callback)> timers = new List<(TimeSpan, Func<bool>)>();

        public static string RuntimePlatform { get; set; } = Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        public static List<Uri> OpenedUris { get; } = new List<Uri>();
        public static bool IsInvokeRequired => false;
        public static int PendingTimers { get { lock (timers) return timers.Count; } }

        public static void OpenUri(Uri uri)
        {
            lock (OpenedUris) OpenedUris.Add(uri);
        }

        public static void BeginInvokeOnMainThread(Action action) => action();

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Task.FromResult(func());

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (timers) timers.Add((interval, callback));
        }

        public static int RunTimers()
        {
            (TimeSpan, Func<bool> Callback)[] due;
            lock (timers) due = timers.ToArray();
            foreach (var t in due)
                if (!t.Callback())
                    lock (timers) timers.Remove(t);
            return due.Length;
        }

        public static void ClearTimers()
        {
            lock (timers) timers.Clear();
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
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
        static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (gate)
            {
                if (instances.TryGetValue(typeof(T), out object single) && !registered.ContainsKey(typeof(T))) return (T)single;
                Type impl = Find(typeof(T));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl, true);
                if (!instances.TryGetValue(impl, out object instance)) instances[impl] = instance = Activator.CreateInstance(impl, true);
                return (T)instance;
            }
        }

        static Type Find(Type contract)
        {
            if (registered.TryGetValue(contract, out Type t)) return t;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !scanned.Add(asm)) continue;
                implementors.AddRange(asm.GetCustomAttributes<DependencyAttribute>().Select(a => a.Implementor).Where(i => i != null));
            }
            return implementors.FirstOrDefault(contract.IsAssignableFrom);
        }

        public static void Register<T>() where T : class
        {
            lock (gate) registered[typeof(T)] = typeof(T);
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate) registered[typeof(T)] = typeof(TImpl);
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (gate)
            {
                registered.Remove(typeof(T));
                instances[typeof(T)] = instance;
            }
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

        public static void Send<TSender>(TSender sender, string message) where TSender : class =>
            Deliver(sender, message, typeof(TSender), null, null);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class =>
            Remove(subscriber, message, typeof(TSender), null);

        public static void ClearSubscribers()
        {
            lock (subscriptions) subscriptions.Clear();
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (Valid(o)) execute((T)o); }) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => { if (Valid(o)) execute((T)o); }, o => Valid(o) && canExecute((T)o)) { }
        static bool Valid(object o) => o is T || (o == null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null));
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

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName)
        {
            if (uniqueName.Contains(".")) throw new ArgumentException("uniqueName must not contain a .");
            Type = effectType;
            Id = uniqueName;
        }
        public Type Type { get; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name) { ShortName = name; }
        public string ShortName { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public PreserveAttribute() { }
        public PreserveAttribute(bool allMembers, bool conditional) { AllMembers = allMembers; Conditional = conditional; }
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }
}
