// Stand-in for Xamarin.Forms.Xaml: runtime XAML loader.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlLoader
    {
        internal const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml", X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const BindingFlags StaticPublic = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
        static readonly Assembly FormsAsm = typeof(BindableObject).Assembly;

        readonly Type callingType;
        object root;
        List<object> stack = new List<object>();
        INameScope scope;

        public XamlLoader(Type callingType)
        {
            this.callingType = callingType;
        }

        public void Load(object view, string xaml)
        {
            XElement e;
            try
            {
                e = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root;
            }
            catch (XmlException ex)
            {
                throw new XamlParseException(ex.Message, null, ex);
            }
            root = view;
            var bo = view as BindableObject;
            scope = (bo == null ? null : NameScope.GetNameScope(bo)) ?? new NameScope();
            if (bo != null)
                NameScope.SetNameScope(bo, scope);
            Build(view, e, null, false);
        }

        static bool IsX(XNamespace ns) => ns == X2009 || ns == X2006;

        static string XAttr(XElement e, string name) => (e.Attribute(XName.Get(name, X2009)) ?? e.Attribute(XName.Get(name, X2006)))?.Value;

        object Create(XElement e)
        {
            var type = ResolveType(e.Name.Namespace, e.Name.LocalName, e, XAttr(e, "TypeArguments"));
            HashSet<string> consumed = null;
            object obj;
            if (type.GetConstructor(new[] { typeof(Func<object>) }) is ConstructorInfo tctor)
            {
                var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
                var ancestors = stack.ToList();
                obj = tctor.Invoke(new object[] { (Func<object>)(() => BuildTemplate(content, ancestors)) });
                return Build(obj, e, null, true);
            }
            if (!e.HasElements && (type == typeof(string) || !string.IsNullOrWhiteSpace(e.Value)) && ContentProperty(type) == null)
                return ConvertString(e.Value.Trim(), type, null, e);
            else if (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null)
            {
                // This stub matches constructor parameters to attributes by parameter name,
                // ignoring case. Xamarin.Forms instead uses x:Arguments or constructors whose
                // parameters carry its ParameterAttribute.
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().All(p => FindAttr(e, p.Name) != null))
                    ?? throw new XamlParseException($"No usable constructor for {type.FullName}", e);
                consumed = new HashSet<string>(ctor.GetParameters().Select(p => FindAttr(e, p.Name).Name.LocalName));
                obj = ctor.Invoke(ctor.GetParameters().Select(p => ConvertString(FindAttr(e, p.Name).Value, p.ParameterType, null, e)).ToArray());
            }
            else
                obj = Activator.CreateInstance(type);
            return Build(obj, e, consumed, false);
        }

        static XAttribute FindAttr(XElement e, string name) =>
            e.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

        object BuildTemplate(XElement content, List<object> ancestors)
        {
            if (content == null)
                return null;
            var (oldStack, oldScope) = (stack, scope);
            stack = new List<object>(ancestors);
            scope = new NameScope();
            try
            {
                var obj = Create(content);
                if (obj is BindableObject b)
                    NameScope.SetNameScope(b, scope);
                return obj;
            }
            finally
            {
                stack = oldStack;
                scope = oldScope;
            }
        }

        object Build(object obj, XElement e, HashSet<string> consumed, bool template)
        {
            stack.Add(obj);
            try
            {
                foreach (var pe in e.Elements().Where(c => c.Name.LocalName.EndsWith(".Resources")))
                    SetPropertyElement(obj, pe);
                foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Value"))
                {
                    if (a.IsNamespaceDeclaration || consumed?.Contains(a.Name.LocalName) == true)
                        continue;
                    if (IsX(a.Name.Namespace))
                    {
                        if (a.Name.LocalName == "Name")
                            scope.RegisterName(a.Value, obj);
                        continue;
                    }
                    SetAttribute(obj, a, e);
                }
                foreach (var c in e.Elements())
                {
                    if (c.Name.LocalName.EndsWith(".Resources"))
                        continue;
                    if (c.Name.LocalName.Contains('.'))
                        SetPropertyElement(obj, c);
                    else if (!template)
                        AddContent(obj, c);
                }
                var text = string.Concat(e.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                if (text.Length > 0 && !template)
                    SetMember(obj, null, ContentProperty(obj.GetType()) ?? throw new XamlParseException($"{obj.GetType().Name} has no content property for text", e), text, e);
                return obj;
            }
            finally
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }

        void SetAttribute(object obj, XAttribute a, XElement e)
        {
            var local = a.Name.LocalName;
            if (obj is Setter setter && local == "Property")
            {
                setter.Property = StyleProperty(a.Value, e);
                return;
            }
            var value = Value(a.Value, e);
            if (obj is Setter s && local == "Value" && value is string str && s.Property != null)
            {
                s.Value = ConvertString(str, s.Property.ReturnType, Prop(StyleTarget(e), s.Property.PropertyName), a);
                return;
            }
            Type owner = null;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveType(a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace, local.Substring(0, dot), e);
                local = local.Substring(dot + 1);
                if (owner.IsInstanceOfType(obj))
                    owner = null;
            }
            SetMember(obj, owner, local, value, a);
        }

        void SetPropertyElement(object obj, XElement pe)
        {
            var local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = ResolveType(pe.Name.Namespace, local.Substring(0, dot), pe);
            var name = local.Substring(dot + 1);
            if (owner.IsInstanceOfType(obj))
                owner = null;
            if (!pe.HasElements)
            {
                SetMember(obj, owner, name, pe.Value.Trim(), pe);
                return;
            }
            foreach (var c in pe.Elements())
                SetOrAdd(obj, owner, name, c);
        }

        void AddContent(object obj, XElement c)
        {
            var cp = ContentProperty(obj.GetType());
            if (cp != null && !(obj is ResourceDictionary))
            {
                SetOrAdd(obj, null, cp, c);
                return;
            }
            var value = Create(c);
            if (obj is ResourceDictionary rd)
                AddResource(rd, value, c);
            else if (!TryAdd(obj, value))
                throw new XamlParseException($"Cannot set the content of {obj.GetType().Name}: it has no ContentPropertyAttribute", c);
        }

        void SetOrAdd(object obj, Type owner, string name, XElement c)
        {
            var value = Create(c);
            var pi = owner == null ? Prop(obj.GetType(), name) : null;
            var cur = pi != null && pi.CanRead ? pi.GetValue(obj) : null;
            if (cur is ResourceDictionary rd && !(value is ResourceDictionary))
                AddResource(rd, value, c);
            else if (cur == null || value is BindingBase || pi.PropertyType.IsInstanceOfType(value) || !TryAdd(cur, value))
                SetMember(obj, owner, name, value, c);
        }

        void AddResource(ResourceDictionary rd, object value, XElement c)
        {
            var key = XAttr(c, "Key") ?? throw new XamlParseException("Resources in a ResourceDictionary need an x:Key", c);
            rd.Add(key, value);
        }

        static bool TryAdd(object coll, object item)
        {
            foreach (var i in coll.GetType().GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && (item == null || i.GetGenericArguments()[0].IsInstanceOfType(item)))
                {
                    i.GetMethod("Add").Invoke(coll, new[] { item });
                    return true;
                }
            if (!(coll is IList list) || coll is Array)
                return false;
            list.Add(item);
            return true;
        }

        void SetMember(object obj, Type owner, string name, object value, IXmlLineInfo li)
        {
            var t = owner ?? obj.GetType();
            var bp = Bindable(t, name);
            var pi = owner == null ? Prop(t, name) : null;
            var setter = bp == null && pi == null ? t.GetMethod("Set" + name, StaticPublic) : null;
            var target = bp?.ReturnType ?? pi?.PropertyType ?? setter?.GetParameters()[1].ParameterType;
            if (target == null)
            {
                if (owner == null && value is string handler && t.GetEvent(name) is EventInfo ev)
                {
                    ev.AddEventHandler(obj, Handler(ev.EventHandlerType, handler, li));
                    return;
                }
                throw new XamlParseException($"No property, bindable property, or event found for '{name}' on {t.FullName}", li);
            }
            if (value is string s)
                value = ConvertString(s, target, pi, li);
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(target))
            {
                if (bp == null || !(obj is BindableObject bindable))
                    throw new XamlParseException($"Cannot bind '{name}' on {t.FullName}: not a bindable property", li);
                bindable.SetBinding(bp, binding);
                return;
            }
            if (bp != null && obj is BindableObject bo)
                bo.SetValue(bp, value);
            else if (pi != null && pi.CanWrite)
                pi.SetValue(obj, value);
            else if (setter != null)
                setter.Invoke(null, new[] { obj, value });
            else
                throw new XamlParseException($"Property '{name}' of {t.FullName} is read-only", li);
        }

        Delegate Handler(Type delegateType, string method, IXmlLineInfo li)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => m.Name == method))
                    if (Delegate.CreateDelegate(delegateType, root, m, false) is Delegate d)
                        return d;
            throw new XamlParseException($"No method {method} with a signature matching {delegateType.Name} found on {root.GetType().FullName}", li);
        }

        static PropertyInfo Prop(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
                if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is PropertyInfo p)
                    return p;
            return null;
        }

        static BindableProperty Bindable(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty bp)
                    return bp;
            return null;
        }

        static string ContentProperty(Type t) =>
            t.GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault()?.Name;

        Type StyleTarget(IXmlLineInfo li) =>
            stack.OfType<Style>().LastOrDefault()?.TargetType ?? throw new XamlParseException("Setter outside a Style with a TargetType", li);

        BindableProperty StyleProperty(string s, XElement e)
        {
            int dot = s.LastIndexOf('.');
            var owner = dot < 0 ? StyleTarget(e) : ResolveTypeName(s.Substring(0, dot), e);
            return Bindable(owner, s.Substring(dot + 1)) ?? throw new XamlParseException($"Cannot resolve property \"{s}\" on {owner.FullName}", e);
        }

        bool TryFindResource(string key, out object value)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
                if (TryResource(stack[i], key, out value))
                    return true;
            for (var p = (root as Element)?.Parent; p != null; p = p.Parent)
                if (TryResource(p, key, out value))
                    return true;
            value = null;
            return Application.Current != null && TryResource(Application.Current, key, out value);
        }

        static bool TryResource(object o, string key, out object value)
        {
            value = null;
            var rd = o as ResourceDictionary ?? Prop(o.GetType(), "Resources")?.GetValue(o) as ResourceDictionary;
            return rd != null && rd.TryGetValue(key, out value);
        }

        object Value(string s, XElement e)
        {
            if (!s.StartsWith("{"))
                return s;
            int i = 0;
            return ParseMarkup(s, ref i, e);
        }

        object ParseMarkup(string s, ref int i, XElement e)
        {
            int start = ++i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                i++;
            var name = s.Substring(start, i - start);
            object positional = null;
            var named = new List<(string Key, object Value)>();
            while (true)
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ','))
                    i++;
                if (i >= s.Length)
                    throw new XamlParseException($"Unterminated markup extension \"{s}\"", e);
                if (s[i] == '}')
                    break;
                int j = i;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.' || s[j] == ':' || s[j] == '_'))
                    j++;
                int k = j;
                while (k < s.Length && char.IsWhiteSpace(s[k]))
                    k++;
                string key = null;
                if (j > i && k < s.Length && s[k] == '=')
                {
                    key = s.Substring(i, j - i);
                    for (i = k + 1; i < s.Length && char.IsWhiteSpace(s[i]); i++) { }
                }
                var value = ParseValue(s, ref i, e);
                if (key == null)
                    positional = value;
                else
                    named.Add((key, value));
            }
            i++;
            return Evaluate(name, positional, named, e);
        }

        object ParseValue(string s, ref int i, XElement e)
        {
            if (i < s.Length && s[i] == '{' && !(i + 1 < s.Length && s[i + 1] == '}'))
                return ParseMarkup(s, ref i, e);
            var sb = new StringBuilder();
            bool quoted = i < s.Length && (s[i] == '\'' || s[i] == '"');
            if (quoted)
            {
                char q = s[i++];
                for (; i < s.Length && s[i] != q; i++)
                    sb.Append(s[i] == '\\' && i + 1 < s.Length ? s[++i] : s[i]);
                i++;
            }
            else
                for (int depth = 0; i < s.Length && (depth > 0 || (s[i] != ',' && s[i] != '}')); i++)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                        i++;
                    else if (s[i] == '{')
                        depth++;
                    else if (s[i] == '}')
                        depth--;
                    sb.Append(s[i]);
                }
            var r = quoted ? sb.ToString() : sb.ToString().Trim();
            return r.StartsWith("{}") ? r.Substring(2) : r;
        }

        object Evaluate(string name, object positional, List<(string Key, object Value)> named, XElement e)
        {
            int c = name.IndexOf(':');
            var ns = c < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, c))
                ?? throw new XamlParseException($"Undeclared xmlns prefix in {name}", e);
            var local = name.Substring(c + 1);
            string Arg(string key) => (string)(positional ?? named.FirstOrDefault(n => n.Key == key).Value);
            // x:Static is the only x: extension handled here. {x:Null}, {x:Type} and {x:Reference}
            // fall through to the type lookup in System and fail. The Xamarin.Forms loader
            // supports all three.
            if (IsX(ns) && local == "Static")
                return StaticMember(Arg("Member"), e);
            if (ns == FormsNs && local == "StaticResource")
                return TryFindResource(Arg("Key"), out var res) ? res : throw new XamlParseException($"StaticResource not found for key {Arg("Key")}", e);
            var type = ResolveType(ns, local, e);
            var obj = Activator.CreateInstance(type);
            if (positional != null)
                SetMember(obj, null, ContentProperty(type) ?? "Path", positional, e);
            foreach (var (key, value) in named)
                SetMember(obj, null, key, value, e);
            return obj;
        }

        object StaticMember(string s, XElement e)
        {
            int dot = s.LastIndexOf('.');
            var type = ResolveTypeName(s.Substring(0, Math.Max(dot, 0)), e);
            var member = s.Substring(dot + 1);
            if (type.GetField(member, StaticPublic) is FieldInfo f)
                return f.GetValue(null);
            if (type.GetProperty(member, StaticPublic) is PropertyInfo p)
                return p.GetValue(null);
            throw new XamlParseException($"No static member {member} on {type.FullName}", e);
        }

        Type ResolveTypeName(string s, XElement e)
        {
            int c = s.IndexOf(':');
            var ns = c < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(s.Substring(0, c))
                ?? throw new XamlParseException($"Undeclared xmlns prefix in {s}", e);
            return ResolveType(ns, s.Substring(c + 1), e);
        }

        Type ResolveType(XNamespace ns, string name, XElement e, string typeArgs = null)
        {
            var key = $"{callingType.Assembly.FullName}|{ns}|{name}";
            if (typeArgs == null && types.TryGetValue(key, out var cached))
                return cached;
            var targs = typeArgs?.Split(',').Select(a => ResolveTypeName(a.Trim(), e)).ToArray();
            var suffix = targs == null ? "" : "`" + targs.Length;
            foreach (var (asm, clrNs) in Candidates(ns.NamespaceName, e))
                if (asm.GetType(clrNs + "." + name + suffix) is Type t)
                    return targs != null ? t.MakeGenericType(targs) : types[key] = t;
            throw new XamlParseException($"Type {name} not found in xmlns {ns.NamespaceName}", e);
        }

        IEnumerable<(Assembly, string)> Candidates(string ns, XElement e)
        {
            if (ns == FormsNs)
                return new[] { (FormsAsm, "Xamarin.Forms") };
            if (IsX(ns))
                return new[] { (typeof(object).Assembly, "System") };
            // Any xmlns other than the Forms URI, the two x URIs and clr-namespace: throws here.
            // Xamarin.Forms also maps custom URIs declared with its XmlnsDefinitionAttribute.
            if (!ns.StartsWith("clr-namespace:"))
                throw new XamlParseException($"Unknown xmlns {ns}", e);
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var asmName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            var list = new List<Assembly>();
            if (asmName != null)
            {
                var named = loaded.FirstOrDefault(a => a.GetName().Name == asmName);
                try
                {
                    named = named ?? Assembly.Load(asmName);
                }
                catch (System.IO.IOException)
                {
                }
                if (named != null)
                    list.Add(named);
            }
            list.Add(callingType.Assembly);
            list.Add(FormsAsm);
            list.AddRange(loaded);
            return list.Distinct().Select(a => (a, parts[0].Trim()));
        }

        object ConvertString(string s, Type t, MemberInfo member, IXmlLineInfo li)
        {
            try
            {
                return Convert(s, t, member, li as XElement ?? (li as XAttribute)?.Parent);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw new XamlParseException($"Cannot convert \"{s}\" into {t}", li, ex is TargetInvocationException ? ex.InnerException : ex);
            }
        }

        /// <summary>
        /// Strings convert only to string, object, Type, enums, primitives and decimal, or through
        /// a System.ComponentModel type converter. A Nullable target such as int? reaches the final
        /// throw. Xamarin.Forms unwraps Nullable types, uses its own TypeConverterAttribute, and
        /// tries implicit conversion operators from string.
        /// </summary>
        object Convert(string s, Type t, MemberInfo member, XElement e)
        {
            if (t == typeof(string) || t == typeof(object))
                return s;
            if ((Converter(member) ?? Converter(t)) is System.ComponentModel.TypeConverter tc)
                return tc.ConvertFromInvariantString(s);
            if (t == typeof(Type))
                return ResolveTypeName(s, e);
            if (t.IsEnum)
                return Enum.Parse(t, s.Replace('|', ','), true);
            if (t.IsPrimitive || t == typeof(decimal))
                return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            throw new XamlParseException($"Cannot convert \"{s}\" into {t}", e);
        }

        static object Converter(MemberInfo m) =>
            m?.GetCustomAttribute<System.ComponentModel.TypeConverterAttribute>(true) is System.ComponentModel.TypeConverterAttribute a && Type.GetType(a.ConverterTypeName) is Type ct
                ? Activator.CreateInstance(ct) : null;
    }
}
