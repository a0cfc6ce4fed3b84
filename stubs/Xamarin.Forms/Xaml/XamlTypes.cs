// Stand-in for Xamarin.Forms.Xaml: LoadFromXaml, XamlCompilation, XamlParseException and markup extension interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> resources = new Dictionary<Assembly, Dictionary<string, string>>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var asm = callingType.Assembly;
            Dictionary<string, string> map;
            lock (resources)
                if (!resources.TryGetValue(asm, out map))
                    resources[asm] = map = MapResources(asm);
            if (!map.TryGetValue(callingType.FullName, out var name))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\" in {asm.GetName().Name}", null);
            using (var s = asm.GetManifestResourceStream(name))
            using (var r = new StreamReader(s))
                new XamlLoader(callingType).Load(view, r.ReadToEnd());
            return view;
        }

        static Dictionary<string, string> MapResources(Assembly asm)
        {
            var map = new Dictionary<string, string>();
            foreach (var name in asm.GetManifestResourceNames())
            {
                if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    continue;
                using (var r = XmlReader.Create(asm.GetManifestResourceStream(name)))
                {
                    if (r.MoveToContent() != XmlNodeType.Element)
                        continue;
                    var cls = r.GetAttribute("Class", XamlLoader.X2009) ?? r.GetAttribute("Class", XamlLoader.X2006);
                    if (cls != null)
                        map[cls] = name;
                }
            }
            return map;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }
    }
}
