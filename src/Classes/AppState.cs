/*
 * Saves and restores the app's view state, meaning the build, graph pan offsets, zoom and search
 * text, as LastState.json in the documents folder. Save snapshots the UI through Current and
 * writes it as JSON. Load reads it back, and Show pushes the values into the UI and redraws. The
 * static Loaded flag makes Load run only once until the next Save.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace POEMate {
    public class AppState {
        public static bool Loaded = false;
        public Build CurrentBuild;
        public float CTX;
        public float CTY;
        public float Scale;
        public string SearchText;
        public static string CurrentFeatureVersion = "1300";

        public string LastFeatureUpdateAlertForVersion;

        [JsonIgnore]
        public static string LastVersion = "0";

        public static AppState Current {
            get
            {
                return new AppState {
                    CurrentBuild = Build.Current,
                    CTX = App.UI.GraphViewControl.CTX,
                    CTY = App.UI.GraphViewControl.CTY,
                    Scale = App.UI.GraphViewControl.ScaleFactor,
                    SearchText = App.UI.SearchText
                };
            }
        }

        
        private void Show()
        {
            // The build is loaded before the view values are set, and Redraw runs last so it draws
            // with the restored pan and zoom.
            CurrentBuild.Load();
            App.UI.GraphViewControl.CTX = CTX;
            App.UI.GraphViewControl.CTY = CTY;
            App.UI.GraphViewControl.ScaleFactor = Scale;
            App.UI.SearchText = SearchText;
            App.UI.GraphViewControl.Redraw();

            // Save always stamps CurrentFeatureVersion, so this alert shows only for a file
            // written with a different version value or lacking the field (null).
            if(LastFeatureUpdateAlertForVersion != CurrentFeatureVersion)
            {
                App.UI.DisplayAlert("Feature Update", "POMate 1.3 new features:\n - Beginner's Tips section.\n - Supporter pack now includes Sustain Calculator, showing info about total skill cost, casts per sec and sustain time ", "Ok");
            }
        }

        public static void Save(){
            string StateFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LastState.json");
            var state = AppState.Current;
            state.LastFeatureUpdateAlertForVersion = AppState.CurrentFeatureVersion; 
            System.IO.File.WriteAllText(StateFile, JsonConvert.SerializeObject(state));
            Loaded = false;
        }
        public static void Load(){
            if(Loaded == true)
            {
                return;
            }
            // Any failure, including a null CurrentBuild inside Show, is swallowed and leaves
            // Loaded false, so a later Load retries; a missing file also returns without setting
            // it.
            try
            {
                string StateFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LastState.json");
                if(File.Exists(StateFile) == false)
                {
                    return;
                }

                AppState LastState = JsonConvert.DeserializeObject<AppState>(System.IO.File.ReadAllText(StateFile));
                if (LastState != null)
                {
                    LastState.Show();
                }

                Loaded = true;
            }
            catch
            {
                
            }
        }
    }
}
