// Stand-in for Xamarin.Forms: bindings (paths, modes, converters, string formats) and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        internal BindingBase() { }
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    internal sealed class BindingExpression
    {
        sealed class Part
        {
            public string Name;
            public string Index;
        }

        static readonly object Unresolved = new object();
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly List<Part> parts = new List<Part>();
        readonly List<(INotifyPropertyChanged Source, int Part)> subscribed = new List<(INotifyPropertyChanged, int)>();
        bool writing;
        public readonly BindingBase Binding;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
            string path = (binding as Binding)?.Path?.Trim() ?? ".";
            foreach (string segment in path.Split('.'))
            {
                string s = segment.Trim();
                while (s.Length > 0)
                {
                    int open = s.IndexOf('[');
                    if (open < 0) { parts.Add(new Part { Name = s }); break; }
                    if (open > 0) parts.Add(new Part { Name = s.Substring(0, open) });
                    int close = s.IndexOf(']', open);
                    parts.Add(new Part { Index = s.Substring(open + 1, close - open - 1).Trim() });
                    s = s.Substring(close + 1);
                }
            }
        }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

        object Source => (Binding as Binding)?.Source ?? target.ContextFor(property);

        public void Apply()
        {
            Unapply();
            BindingMode mode = Mode;
            if (mode == BindingMode.OneWayToSource)
            {
                Walk(Source, parts.Count - 1, true);
                TargetChanged();
                return;
            }
            object value = Walk(Source, parts.Count, mode != BindingMode.OneTime);
            target.SetValueCore(property, ToTarget(value), BindableObject.How.Binding);
        }

        public void Unapply()
        {
            foreach (var n in subscribed) n.Source.PropertyChanged -= OnSourceChanged;
            subscribed.Clear();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (writing) return;
            string name = e.PropertyName;
            if (!subscribed.Any(n => n.Source == sender && (string.IsNullOrEmpty(name) || name == parts[n.Part].Name
                || (parts[n.Part].Name == null && (name == "Item" || name.StartsWith("Item["))))))
                return;
            {
                if (Mode == BindingMode.OneWayToSource) { Walk(Source, parts.Count - 1, false); TargetChanged(); }
                else Apply();
            }
        }

        object Walk(object obj, int count, bool subscribe)
        {
            for (int i = 0; i < count; i++)
            {
                if (obj == null) return Unresolved;
                if (subscribe && obj is INotifyPropertyChanged n)
                {
                    // Sources are subscribed with ordinary strong handlers, while Xamarin.Forms
                    // listens through weak proxies, so here a source keeps this expression alive
                    // until Unapply runs.
                    n.PropertyChanged += OnSourceChanged;
                    subscribed.Add((n, i));
                }
                if (!TryGet(obj, parts[i], out obj)) return Unresolved;
            }
            return obj;
        }

        static readonly Dictionary<(Type, string), MemberInfo> cache = new Dictionary<(Type, string), MemberInfo>();

        static MemberInfo Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0 && p.CanRead);
                // Public fields are resolved too in this stub, whereas Xamarin.Forms bindings
                // reach only properties.
                m ??= type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                cache[(type, name)] = m;
                return m;
            }
        }

        static Type MemberType(MemberInfo m) => m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;

        static bool TryIndex(object obj, string index, out PropertyInfo indexer, out object key)
        {
            key = null;
            indexer = null;
            // Only public single-parameter indexer properties are tried, so an array element
            // cannot be reached by an index here, which Xamarin.Forms supports.
            foreach (var p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length == 1 && TypeConversion.TryConvert(index, ps[0].ParameterType, out key)) { indexer = p; return true; }
            }
            return false;
        }

        static bool TryGet(object obj, Part part, out object value)
        {
            value = null;
            try
            {
                if (part.Index == null)
                {
                    var m = Find(obj.GetType(), part.Name);
                    if (m == null) return false;
                    value = m is PropertyInfo pi ? pi.GetValue(obj) : ((FieldInfo)m).GetValue(obj);
                    return true;
                }
                if (!TryIndex(obj, part.Index, out var indexer, out object key)) return false;
                value = indexer.GetValue(obj, new[] { key });
                return true;
            }
            catch (Exception e) when (e is TargetInvocationException || e is ArgumentException || e is KeyNotFoundException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }

        object Default => property.DefaultCreator != null ? property.DefaultCreator(target) : property.DefaultValue;

        object ToTarget(object value)
        {
            if (value == Unresolved) return Default;
            if (Binding is Binding b && b.Converter != null)
                value = b.Converter.Convert(value, property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (Binding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            return TypeConversion.TryConvert(value, property.ReturnType, out object converted) ? converted : Default;
        }

        public void TargetChanged()
        {
            BindingMode mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            if (parts.Count == 0) return;
            object owner = Walk(Source, parts.Count - 1, false);
            if (owner == null || owner == Unresolved) return;
            Part last = parts[parts.Count - 1];
            object value = target.GetValue(property);
            try
            {
                // A path ending in an indexer is never written back in this stub, while
                // Xamarin.Forms writes two-way values through the indexer.
                var m = last.Index == null ? Find(owner.GetType(), last.Name) : null;
                if (m == null || (m is PropertyInfo p && !p.CanWrite) || (m is FieldInfo f && f.IsInitOnly)) return;
                if (!Back(ref value, MemberType(m))) return;
                writing = true;
                if (m is PropertyInfo pi) pi.SetValue(owner, value);
                else ((FieldInfo)m).SetValue(owner, value);
            }
            finally
            {
                writing = false;
            }
        }

        bool Back(ref object value, Type type)
        {
            if (Binding is Binding b && b.Converter != null)
                value = b.Converter.ConvertBack(value, type, b.ConverterParameter, CultureInfo.CurrentUICulture);
            return TypeConversion.TryConvert(value, type, out value);
        }
    }

    internal static class TypeConversion
    {
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type == typeof(object) || type.IsInstanceOfType(value)) return true;
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u.IsInstanceOfType(value)) return true;
            var inv = CultureInfo.InvariantCulture;
            if (u == typeof(string))
            {
                result = value is IFormattable f ? f.ToString(null, inv) : value.ToString();
                return true;
            }
            if (u.IsEnum)
            {
                if (value is string es) return Enum.TryParse(u, es.Trim(), true, out result);
                if (value is IConvertible && value.GetType().IsPrimitive) { result = Enum.ToObject(u, value); return true; }
            }
            if (value is string s && (u.IsPrimitive || u == typeof(decimal)))
            {
                s = s.Trim();
                bool ok;
                if (u == typeof(bool)) { ok = bool.TryParse(s, out bool bv); result = bv; return ok; }
                if (u == typeof(double) || u == typeof(float))
                {
                    ok = double.TryParse(s, NumberStyles.Float, inv, out double d);
                    result = u == typeof(float) ? (object)(float)d : d;
                    return ok;
                }
                if (!long.TryParse(s, NumberStyles.Integer, inv, out long lv)) return false;
                try { result = System.Convert.ChangeType(lv, u, inv); return true; } catch (OverflowException) { return false; }
            }
            if (value is IConvertible && (u.IsPrimitive || u == typeof(decimal)) && !(value is string))
            {
                try { result = System.Convert.ChangeType(value, u, inv); return true; } catch (Exception) { return false; }
            }
            foreach (var m in u.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if (m.Name != "op_Implicit" || m.ReturnType != u) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) { result = m.Invoke(null, new[] { value }); return true; }
            }
            var tc = TypeDescriptor.GetConverter(u);
            if (tc != null && tc.CanConvertFrom(value.GetType()))
            {
                try { result = tc.ConvertFrom(null, inv, value); return result != null || !u.IsValueType; } catch (Exception) { return false; }
            }
            result = null;
            return false;
        }
    }
}
