// Stand-in for Xamarin.Forms: the element tree (parents, logical children, name scopes, resources, styles).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        readonly List<Element> logical = new List<Element>();
        readonly List<Element> attached = new List<Element>();
        Element parent;
        string styleId;

        public event EventHandler<ElementEventArgs> ChildAdded;

        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }

        public string StyleId
        {
            get => styleId;
            set
            {
                if (styleId == value) return;
                OnPropertyChanging();
                styleId = value;
                OnPropertyChanged();
            }
        }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                OnPropertyChanging();
                parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<Element> LogicalChildren => logical;

        public IEnumerable<Element> Descendants()
        {
            foreach (Element child in logical.ToList())
            {
                yield return child;
                foreach (Element d in child.Descendants()) yield return d;
            }
        }

        internal void InsertLogical(int index, Element child)
        {
            if (child == null) return;
            logical.Insert(index < 0 || index > logical.Count ? logical.Count : index, child);
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        internal void AddLogical(Element child) => InsertLogical(-1, child);

        internal void RemoveLogical(Element child)
        {
            if (child == null || !logical.Remove(child)) return;
            if (child.Parent == this) child.Parent = null;
        }

        internal void MoveLogical(Element child, int index)
        {
            if (!logical.Remove(child)) return;
            logical.Insert(Math.Min(index, logical.Count), child);
        }

        internal void Attach(Element dependent)
        {
            if (!attached.Contains(dependent)) attached.Add(dependent);
            dependent.parent = this;
            SetInheritedBindingContext(dependent, BindingContext);
        }

        internal void Detach(Element dependent)
        {
            attached.Remove(dependent);
            if (dependent.parent == this) dependent.parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            object context = BindingContext;
            foreach (Element child in logical.ToList()) SetInheritedBindingContext(child, context);
            foreach (Element dependent in attached.ToList()) SetInheritedBindingContext(dependent, context);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.parent)
            {
                INameScope scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        internal virtual ResourceDictionary OwnResources => null;

        public bool TryGetResource(string key, out object value)
        {
            bool sawApp = false;
            for (Element e = this; e != null; e = e.parent)
            {
                if (e is Application) sawApp = true;
                ResourceDictionary rd = e.OwnResources;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            value = null;
            return !sawApp && Application.Current?.OwnResources != null && Application.Current.OwnResources.TryGetValue(key, out value);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();

        public object this[string key]
        {
            get => TryGetValue(key, out object v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => inner[key] = value;
        }

        public void Add(string key, object value)
        {
            if (inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            this[key] = value;
        }

        public bool TryGetValue(string key, out object value) => inner.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        /// <summary>
        /// Only Setters are applied here. A Xamarin.Forms Style also handles BasedOn, Triggers and
        /// Behaviors, and can be unapplied again.
        /// </summary>
        internal void ApplyTo(Element element)
        {
            foreach (Setter setter in Setters)
                if (setter.Property != null) element.SetValueCore(setter.Property, setter.Value, BindableObject.How.Style);
        }
    }

    public abstract class Effect
    {
        internal Effect() { }

        /// <summary>
        /// Nothing in this stub calls OnAttached or OnDetached, while Xamarin.Forms calls them when
        /// an effect is added to or removed from an element's Effects.
        /// </summary>
        protected abstract void OnAttached();
        protected abstract void OnDetached();
    }

    public abstract class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
    {
        public TControl Control { get; set; }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => names.TryGetValue(name, out object o) ? o : null;
        /// <summary>
        /// A repeated name silently replaces the earlier entry here, whereas Xamarin.Forms
        /// NameScope.RegisterName throws ArgumentException for a name that is already registered.
        /// </summary>
        public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;
    }
}
