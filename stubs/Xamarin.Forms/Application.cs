// Stand-in for Xamarin.Forms: the application (Current, MainPage, resources, persisted Properties, start/sleep/resume).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application current;
        internal readonly List<Page> Modals = new List<Page>();
        Page mainPage;
        ResourceDictionary resources;
        Dictionary<string, object> properties;

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get => current;
            set => current = value;
        }

        public static string PropertiesFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage == value) return;
                OnPropertyChanging();
                RemoveLogical(mainPage);
                mainPage = value;
                AddLogical(value);
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set
            {
                resources = value;
                OnPropertyChanged();
            }
        }

        internal override ResourceDictionary OwnResources => resources;

        public IDictionary<string, object> Properties => properties ??= LoadProperties();

        static Dictionary<string, object> LoadProperties()
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(PropertiesFile)) return result;
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(PropertiesFile));
            foreach (var kv in stored)
            {
                Type t = Type.GetType(kv.Value[0]);
                result[kv.Key] = t == null || t == typeof(string) ? kv.Value[1] : Convert.ChangeType(kv.Value[1], t, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Values are saved as a type name plus an invariant string and rebuilt with
        /// Convert.ChangeType, so only simple convertible types come back as they were;
        /// Xamarin.Forms serializes them with DataContractSerializer. The file is written
        /// synchronously before the task is returned.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            if (properties == null) return Task.CompletedTask;
            var stored = properties.Where(kv => kv.Value != null).ToDictionary(kv => kv.Key,
                kv => new[] { kv.Value.GetType().FullName, Convert.ToString(kv.Value, CultureInfo.InvariantCulture) });
            Directory.CreateDirectory(Path.GetDirectoryName(PropertiesFile));
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(stored));
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart()
        {
            current = this;
            OnStart();
            (Modals.LastOrDefault() ?? MainPage)?.SendAppearing();
        }

        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume()
        {
            current = this;
            OnResume();
        }
    }
}
