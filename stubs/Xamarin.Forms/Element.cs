// Stand-in for Xamarin.Forms: the element tree (parents, logical children, name scopes, resources, styles, effects).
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
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        readonly List<Element> logical = new List<Element>();
        readonly List<Element> attached = new List<Element>();
        Element parent;
        string styleId;
        Dictionary<BindableProperty, string> dynamicResources;
        ObservableCollection<Effect> effects;

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Guid Id { get; } = Guid.NewGuid();
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }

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
                OnParentSet();
                OnPropertyChanged();
            }
        }

        public Element RealParent => parent;
        public IReadOnlyList<Element> LogicalChildren => logical;

        public IEnumerable<Element> Descendants()
        {
            foreach (Element child in logical.ToList())
            {
                yield return child;
                foreach (Element d in child.Descendants()) yield return d;
            }
        }

        public IList<Effect> Effects
        {
            get
            {
                if (effects != null) return effects;
                effects = new ObservableCollection<Effect>();
                effects.CollectionChanged += (s, e) =>
                {
                    foreach (Effect ef in e.OldItems?.Cast<Effect>() ?? Enumerable.Empty<Effect>()) ef.Detach();
                    foreach (Effect ef in e.NewItems?.Cast<Effect>() ?? Enumerable.Empty<Effect>()) ef.Attach(this);
                };
                return effects;
            }
        }

        protected virtual void OnParentSet() => RefreshResources();

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this) child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        internal void InsertLogical(int index, Element child)
        {
            if (child == null) return;
            logical.Insert(index < 0 || index > logical.Count ? logical.Count : index, child);
            OnChildAdded(child);
        }

        internal void AddLogical(Element child) => InsertLogical(-1, child);

        internal void RemoveLogical(Element child)
        {
            if (child == null || !logical.Remove(child)) return;
            OnChildRemoved(child);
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

        public void SetDynamicResource(BindableProperty property, string key)
        {
            (dynamicResources ??= new Dictionary<BindableProperty, string>())[property] = key;
            if (TryGetResource(key, out object value)) SetValueCore(property, value, How.Local);
        }

        internal void RefreshResources()
        {
            if (dynamicResources == null && ResourceDictionary.ImplicitStyles == 0) return;
            RefreshOwn();
            foreach (Element d in Descendants()) d.RefreshOwn();
        }

        void RefreshOwn()
        {
            if (dynamicResources != null)
                foreach (var kv in dynamicResources.ToList())
                    if (TryGetResource(kv.Value, out object value)) SetValueCore(kv.Key, value, How.Local);
            if (ResourceDictionary.ImplicitStyles > 0) (this as VisualElement)?.RefreshImplicitStyle();
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        internal static int ImplicitStyles;
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        List<ResourceDictionary> merged;

        public ICollection<ResourceDictionary> MergedDictionaries => merged ??= new List<ResourceDictionary>();
        public Uri Source { get; set; }

        public object this[string key]
        {
            get => TryGetValue(key, out object v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set
            {
                if (value is Style s && s.TargetType?.FullName == key && !inner.ContainsKey(key)) ImplicitStyles++;
                inner[key] = value;
            }
        }

        public void Add(string key, object value)
        {
            if (inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            this[key] = value;
        }

        public void Add(Style style) => Add(style.TargetType.FullName, style);
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public bool TryGetValue(string key, out object value)
        {
            if (inner.TryGetValue(key, out value)) return true;
            if (merged != null)
                for (int i = merged.Count - 1; i >= 0; i--)
                    if (merged[i].TryGetValue(key, out value)) return true;
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => inner.Remove(key);
        public void Clear() => inner.Clear();
        public int Count => inner.Count;
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(Element element)
        {
            if (BasedOn != null) BasedOn.ApplyTo(element);
            else if (BaseResourceKey != null && element.TryGetResource(BaseResourceKey, out object b) && b is Style bs) bs.ApplyTo(element);
            foreach (Setter setter in Setters)
            {
                if (setter.Property == null) continue;
                if (setter.Value is BindingBase binding) element.SetBindingCore(setter.Property, binding, true);
                else element.SetValueCore(setter.Property, setter.Value, BindableObject.How.Style);
            }
        }
    }

    public abstract class Effect
    {
        internal Effect() { }
        public Element Element { get; set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; internal set; }

        protected abstract void OnAttached();
        protected abstract void OnDetached();

        internal virtual void Attach(Element element) => Element = element;
        internal virtual void Detach()
        {
            SendDetached();
            Element = null;
        }

        public virtual void SendAttached()
        {
            if (IsAttached) return;
            OnAttached();
            IsAttached = true;
        }

        public virtual void SendDetached()
        {
            if (!IsAttached) return;
            OnDetached();
            IsAttached = false;
        }

        public static Effect Resolve(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                string group = asm.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName;
                foreach (ExportEffectAttribute ex in asm.GetCustomAttributes<ExportEffectAttribute>())
                    if ((group == null ? ex.Id : group + "." + ex.Id) == name)
                    {
                        var effect = (Effect)Activator.CreateInstance(ex.Type);
                        effect.ResolveId = name;
                        return effect;
                    }
            }
            return new NullEffect { ResolveId = name };
        }

        sealed class NullEffect : Effect
        {
            protected override void OnAttached() { }
            protected override void OnDetached() { }
        }
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId) { Inner = Resolve(effectId); }
        public Effect Inner { get; }
        protected override void OnAttached() { }
        protected override void OnDetached() { }
        internal override void Attach(Element element)
        {
            base.Attach(element);
            Inner.Attach(element);
        }
        public override void SendAttached()
        {
            base.SendAttached();
            Inner.SendAttached();
        }
        public override void SendDetached()
        {
            Inner.SendDetached();
            base.SendDetached();
        }
    }

    public abstract class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
    {
        public TContainer Container { get; set; }
        public TControl Control { get; set; }
        protected virtual void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) { }
        public void SendElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) => OnElementPropertyChanged(args);
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => names.TryGetValue(name, out object o) ? o : null;
        public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;
        public void UnregisterName(string name) => names.Remove(name);
    }
}
