// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init/Context, FormsAppCompatActivity, exported renderers, alerts for the host to answer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static AContext Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only stores the context and sets IsInitialized. The bundle is ignored, and none of the
        /// platform service setup that the real Forms.Init performs happens here.
        /// </summary>
        public static void Init(AContext activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        [Obsolete("Use ViewRenderer(Context) instead")]
        protected ViewRenderer() : base(Forms.Context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            if (control != null)
            {
                AddView(control);
            }
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    public class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        private static Dictionary<Type, Type> renderers;

        public static IVisualElementRenderer GetRenderer(BindableObject bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(BindableObject bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        private static Dictionary<Type, Type> Renderers
        {
            get
            {
                if (renderers == null)
                {
                    renderers = new Dictionary<Type, Type>();
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        foreach (var a in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(ExportRendererAttribute)))
                        {
                            renderers[(Type)a.ConstructorArguments[0].Value] = (Type)a.ConstructorArguments[1].Value;
                        }
                    }
                }
                return renderers;
            }
        }

        private static Type RendererTypeFor(Type elementType)
        {
            for (var t = elementType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (Renderers.TryGetValue(t, out var r))
                {
                    return r;
                }
            }
            return null;
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var type = RendererTypeFor(element.GetType());
            if (type == null)
            {
                return null;
            }
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(AContext) }, null);
            var renderer = (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { context }) : Activator.CreateInstance(type, true));
            renderer.SetElement(element);
            SetRenderer(element, renderer);
            Attach(renderer.View);
            return renderer;
        }

        private static void Attach(AView view)
        {
            if (view is OpenTK.Platform.Android.AndroidGameView game)
            {
                game.Attach();
            }
            if (view is global::Android.Views.ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    Attach(group.GetChildAt(i));
                }
            }
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, AContext> watched = new System.Runtime.CompilerServices.ConditionalWeakTable<Element, AContext>();

        internal static void RenderTree(Element element, AContext context)
        {
            if (!watched.TryGetValue(element, out _))
            {
                watched.Add(element, context);
                element.ChildAdded += (s, e) => RenderTree(e.Element, context);
            }
            if (element is VisualElement visual && GetRenderer(visual) == null)
            {
                CreateRendererWithContext(visual, context);
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                RenderTree(child, context);
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started, asleep;

        public List<AlertArguments> PendingAlerts { get; } = new List<AlertArguments>();

        /// <summary>
        /// Completes the oldest queued alert with the given answer and removes it from the queue.
        /// It throws if no alert is waiting.
        /// </summary>
        public AlertArguments Answer(bool accept)
        {
            if (PendingAlerts.Count == 0)
            {
                throw new InvalidOperationException("No alert is showing");
            }
            var alert = PendingAlerts[0];
            PendingAlerts.RemoveAt(0);
            alert.SetResult(accept);
            return alert;
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            // Alerts that pages send are queued, not shown as dialogs as in Xamarin.Forms. Each
            // one stays unanswered until the host calls Answer. Unsubscribing first keeps a second
            // LoadApplication from queueing each alert twice.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (sender, alert) => PendingAlerts.Add(alert));
            Platform.RenderTree(application, this);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (application != null && asleep)
            {
                asleep = false;
                application.SendResume();
            }
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            Sleep();
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            Sleep();
        }

        protected internal override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            base.OnDestroy();
        }

        private void Sleep()
        {
            if (application != null && started && !asleep)
            {
                asleep = true;
                application.SendSleep();
            }
        }
    }
}
