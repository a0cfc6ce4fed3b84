// Stand-in for Xamarin.Forms: bindable objects and properties (values, defaults, callbacks, bindings, inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangedDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate TPropertyType CoerceValueDelegate<TPropertyType>(BindableObject bindable, TPropertyType value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate TPropertyType CreateDefaultValueDelegate<in TDeclarer, TPropertyType>(TDeclarer bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate bool ValidateValueDelegate<in TPropertyType>(BindableObject bindable, TPropertyType value);

        internal ValidateValueDelegate Validate;
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, bool readOnly, bool attached)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (mode == BindingMode.Default) mode = BindingMode.OneWay;
            PropertyName = name;
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            // A non-null default that cannot be converted to the return type is kept unconverted
            // in this stub, whereas Xamarin.Forms throws an ArgumentException.
            if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && TypeConversion.TryConvert(defaultValue, returnType, out object d)) defaultValue = d;
            DefaultValue = defaultValue;
            DefaultBindingMode = mode;
            IsReadOnly = readOnly;
            IsAttached = attached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        public override string ToString() => DeclaringType?.Name + "." + PropertyName;

        static BindableProperty Make(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, ValidateValueDelegate validateValue,
            BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging, CoerceValueDelegate coerceValue,
            CreateDefaultValueDelegate defaultValueCreator, bool readOnly, bool attached) =>
            new BindableProperty(name, returnType, declaringType, defaultValue, mode, readOnly, attached)
            {
                Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging, Coerce = coerceValue, DefaultCreator = defaultValueCreator
            };

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindablePropertyKey(Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        [Obsolete("Use the non-generic Create")]
        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate<TPropertyType> validateValue = null, BindingPropertyChangedDelegate<TPropertyType> propertyChanged = null,
            BindingPropertyChangingDelegate<TPropertyType> propertyChanging = null, CoerceValueDelegate<TPropertyType> coerceValue = null,
            CreateDefaultValueDelegate<TDeclarer, TPropertyType> defaultValueCreator = null) where TDeclarer : BindableObject
        {
            Expression body = getter.Body;
            if (body is UnaryExpression u) body = u.Operand;
            string name = (body as MemberExpression)?.Member.Name ?? throw new ArgumentException("getter must be a member access", nameof(getter));
            return Make(name, typeof(TPropertyType), typeof(TDeclarer), defaultValue, defaultBindingMode,
                validateValue == null ? null : (b, v) => validateValue(b, (TPropertyType)v),
                propertyChanged == null ? null : (b, o, n) => propertyChanged(b, (TPropertyType)o, (TPropertyType)n),
                propertyChanging == null ? null : (b, o, n) => propertyChanging(b, (TPropertyType)o, (TPropertyType)n),
                coerceValue == null ? null : (b, v) => coerceValue(b, (TPropertyType)v),
                defaultValueCreator == null ? null : b => defaultValueCreator((TDeclarer)b), false, false);
        }
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        internal enum How { Local, Binding, Style }

        internal sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public bool FromStyle;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        /// <summary>
        /// The inherited context is held by a strong reference here, whereas Xamarin.Forms keeps it
        /// in a WeakReference.
        /// </summary>
        object inheritedContext;
        internal object ParentContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.ContextChanged());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => inheritedContext ?? GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        void ContextChanged()
        {
            inheritedContext = null;
            ApplyBindings(true);
            OnBindingContextChanged();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable.ParentContext = value;
            bindable.slots.TryGetValue(BindingContextProperty, out Slot s);
            if (s?.Binding != null)
            {
                s.Binding.Apply();
                return;
            }
            if (s != null && s.IsSet) return;
            if (ReferenceEquals(bindable.inheritedContext, value)) return;
            bindable.inheritedContext = value;
            bindable.ApplyBindings(true);
            bindable.OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (slots.TryGetValue(property, out Slot s) || !create) return s;
            s = new Slot { Value = property.DefaultCreator != null ? property.DefaultCreator(this) : property.DefaultValue };
            slots[property] = s;
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (slots.TryGetValue(property, out Slot s)) return s.Value;
            return property.DefaultCreator != null ? GetSlot(property, true).Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, How.Local);
        }

        /// <summary>
        /// A null key gives a NullReferenceException in this stub, unlike Xamarin.Forms, which
        /// throws ArgumentNullException.
        /// </summary>
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, How.Local);

        internal void SetValueCore(BindableProperty property, object value, How how)
        {
            if (!TypeConversion.TryConvert(value, property.ReturnType, out object converted))
                throw new ArgumentException($"Value \"{value}\" ({value?.GetType()}) is not assignable to {property.ReturnType} ({property.PropertyName}).");
            if (property.Validate != null && !property.Validate(this, converted))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.Coerce != null) converted = property.Coerce(this, converted);

            Slot s = GetSlot(property, true);
            if (how == How.Style && s.IsSet && !s.FromStyle) return;
            if (how == How.Local && s.Binding != null && (s.Binding.Mode == BindingMode.OneWay || s.Binding.Mode == BindingMode.OneTime))
            {
                s.Binding.Unapply();
                s.Binding = null;
            }
            s.IsSet = true;
            s.FromStyle = how == How.Style;
            object old = s.Value;
            if (Equals(old, converted)) return;

            OnPropertyChanging(property.PropertyName);
            property.Changing?.Invoke(this, old, converted);
            s.Value = converted;
            if (how != How.Binding) s.Binding?.TargetChanged();
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, converted);
        }

        internal void ClearCore(BindableProperty property)
        {
            if (!slots.TryGetValue(property, out Slot s) || !s.IsSet) return;
            object old = s.Value, def = property.DefaultCreator != null ? property.DefaultCreator(this) : property.DefaultValue;
            s.IsSet = false;
            s.FromStyle = false;
            if (Equals(old, def)) return;
            OnPropertyChanging(property.PropertyName);
            property.Changing?.Invoke(this, old, def);
            s.Value = def;
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, def);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            Slot s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.Binding = new BindingExpression(this, targetProperty, binding);
            s.Binding.Apply();
        }

        internal void RemoveStyleValues()
        {
            foreach (var kv in slots.ToList())
                if (kv.Value.FromStyle) ClearCore(kv.Key);
        }

        void ApplyBindings(bool skipContext)
        {
            foreach (var kv in slots.Where(k => k.Value.Binding != null).ToList())
                if (!(skipContext && kv.Key == BindingContextProperty)) kv.Value.Binding?.Apply();
        }

        internal object ContextFor(BindableProperty property) => property == BindingContextProperty ? ParentContext : BindingContext;
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }
}
