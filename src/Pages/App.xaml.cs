/*
 * Sets up the application and keeps its main objects in static fields so other code can reach them
 * as App.skilltree, App.UI and so on. The constructor runs POEGem.Init before InitPages creates
 * the skill tree and pages, then shows MainUI as the root page. State is loaded on start, saved on
 * sleep, and saved and reloaded around a reload.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace POEMate
{
    public partial class App : Application
    {
        public static SkillTree skilltree;
        public static MainUI UI;
        public static SplashScreen Splash;
        public static SupporterPackPage SPPage;
        public static UISwitches UISwitch;
        public static AssetsUpdater SkillTreeAssetsUpdater;
        
        public static Dictionary<string, InAppProductInfo> InAppProducts;
        public static NavigationPage Nav;
        public static FAQPage FAQ;

        public App()
        {
            InitializeComponent();
            POEGem.Init();
            Splash = new SplashScreen();
            InitPages();
            MainPage = UI;
        }

        static public void InitPages()
        {
            
            InAppProducts = InAppPurchaseManager.InitProductList();
            skilltree = new SkillTree();
            UISwitch = new UISwitches();
            UI = new MainUI();            
            SPPage = new SupporterPackPage();
            FAQ = new FAQPage("FAQ.html", "Beginner's tips to play your own build");
           
            SkillTreeAssetsUpdater = new AssetsUpdater();
        }

        /// <summary>
        /// Saves state before the tree, graph and jewel list rebuild and loads it back afterwards,
        /// so current settings survive; the work runs on the main thread because it touches UI
        /// objects.
        /// </summary>
        static public void Reload()
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                AppState.Save();
                skilltree.Reload();
                UI.GraphViewControl.Reload();
                UI.PopulateJewelsList();
                AppState.Load();
            });
        }


        protected override void OnStart()
        {

            // Runs before AppState.Load, so anything it saves is there when the load reads state.
            BuildV1.ConvertAndSave();
            AppState.Load();
        }

        protected override void OnSleep()
        {

            AppState.Save();
        }

        protected override void OnResume()
        {
            
        }
    }
}
