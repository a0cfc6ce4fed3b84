/*
 * Code-behind for the main Xamarin.Forms page of a skill-tree planner. The constructor positions
 * the overlay frames, builds the class, ascendancy and second-ascendancy pick lists, and wires
 * their selection handlers. Choosing an entry pushes the class names into App.skilltree and the
 * graph view, activates the matching start nodes and redraws. LastSelectedChar carries the class
 * row picked in the first list into the ascendancy list's handler, because ascendancy items only
 * know their index within their class. Toolbar handlers close the other dropdowns before toggling
 * their own, reset or load the tree from the clipboard, copy it out, and forward search text to
 * the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;


using Xamarin.Essentials;


namespace POEMate
{
    public partial class MainUI : ContentPage
    {
        bool IsDownloading;
        public  const int MasterWidthVisible = 300;
        /// <summary>
        /// Index into ClassNames of the class row last tapped in CharList;
        /// AscendancyList_ItemSelected passes it to SetSelectedChar.
        /// </summary>
        public int LastSelectedChar;
        

        public ObservableCollection<AttributeSum> StatsTotals = new ObservableCollection<AttributeSum>();

       

        /// <summary>
        /// One item per ClassNames entry, with the item ID equal to its position.
        /// </summary>
        List<CharListItem> CharListSource = new List<CharListItem>();
        /// <summary>
        /// Indexed by class ID; each inner list holds one item per name in
        /// App.skilltree.AscendancyNames for that class, with IDs counted from 0 within the class.
        /// </summary>
        List<List<CharListItem>> AscCharListSource = new List<List<CharListItem>>();
        /// <summary>
        /// Holds "None" with ID 0, followed by the Ascendancy2Names entries with IDs 1 to 3.
        /// </summary>
        List<CharListItem> Ascendancy2ListSource = new List<CharListItem>();

        /// <summary>
        /// Position is the class ID. It indexes AscendancyNames and StartNodes and forms image
        /// names such as "Char2.png", so reordering this array changes every lookup.
        /// </summary>
        readonly string[] ClassNames = { "Scion", "Marauder", "Ranger", "Witch", "Duelist", "Templar", "Shadow" };
        readonly string[] Ascendancy2Names = { "Warlock", "Warden", "Primalist" };


        public MainUI()
        {
            InitializeComponent();
            IsDownloading = false;


            // With no flags, every value of the tooltip's layout bounds is read as an absolute
            // size or position, not a proportion.
            AbsoluteLayout.SetLayoutFlags(SkillInfoTooltip, AbsoluteLayoutFlags.None);

            AbsoluteLayout.SetLayoutBounds(CharSelectFrame, new Rectangle(0, StaticDimensions.DropDownFromTopForChars, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(BuildSelectFrame, new Rectangle(0, StaticDimensions.DropDownFromTopForChars, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(AurasSubPanel, new Rectangle(StaticDimensions.MasterRightClipSide, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(SustainGemsSubPanel, new Rectangle(StaticDimensions.MasterRightClipSide, 50, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(AscendancySelectFrame, new Rectangle(StaticDimensions.CharPanelW + 6, StaticDimensions.DropDownFromTopForChars, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(Ascendancy2SelectFrame, new Rectangle(0, StaticDimensions.DropDownFromTop, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // HeightProportional makes the height value a fraction of the parent's height, so the
            // side frame spans ReverseUIFactor of it.
            AbsoluteLayout.SetLayoutFlags(SideFrame, AbsoluteLayoutFlags.HeightProportional);
            AbsoluteLayout.SetLayoutBounds(SideFrame, new Rectangle(0, 0, AbsoluteLayout.AutoSize, StaticDimensions.ReverseUIFactor));
            // Here the width value is read as a fraction of the parent's width.
            AbsoluteLayout.SetLayoutFlags(TopToolbar, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(TopToolbar, new Rectangle(0, 0, StaticDimensions.ReverseUIFactor, AbsoluteLayout.AutoSize));



            SearchEntry.TextChanged += SearchText_TextChanged;


            // App.skilltree must already be loaded and must have AscendancyNames for each of the
            // seven classes. Ascendancy images combine both indices, e.g. class 2 and ascendancy 1
            // give "Char21.png".
            int CharIndex = 0;
            foreach (string ClassName in ClassNames)
            {
                CharListSource.Add(new CharListItem(CharIndex, ClassName, "Char" + CharIndex + ".png"));
                int AscIndex = 0;
                AscCharListSource.Add(new List<CharListItem>());
                foreach (string AscName in App.skilltree.AscendancyNames[CharIndex])
                {
                    AscCharListSource[CharIndex].Add(new CharListItem(AscIndex, AscName, "Char" + CharIndex + AscIndex + ".png"));
                    AscIndex++;
                }
                CharIndex++;
            }

            // The counter is reused from 1 so that "None" keeps ID 0; "Warden" becomes ID 2 with
            // image "Asc2_2.png".
            CharIndex = 1;
            Ascendancy2ListSource.Add(new CharListItem(0, "None", ""));
            foreach (string A2Name in Ascendancy2Names)
            {
                Ascendancy2ListSource.Add(new CharListItem(CharIndex, A2Name, "Asc2_" + CharIndex + ".png"));
                CharIndex++;
            }


            CharList.ItemsSource = CharListSource;
            CharList.ItemSelected += CharList_ItemSelected;

            // Starts on Scion's ascendancies; CharList_ItemSelected swaps in the chosen class's
            // list.
            AscendancyList.ItemsSource = AscCharListSource[0];
            AscendancyList.ItemSelected += AscendancyList_ItemSelected;

            Ascendancy2List.ItemsSource = Ascendancy2ListSource;
            Ascendancy2List.ItemSelected += Ascendancy2List_ItemSelected;


            // The purchase flag is also appended to the GLErrors log, which the copy button
            // exports when TraceGL is set.
            App.UISwitch.SupporterPackPurchased = App.InAppProducts["POEMateSupporterPack"].IsPurchased;
            App.UISwitch.GLErrors += "POEMateSupporterPack switch: " + App.UISwitch.SupporterPackPurchased.ToString() + "\n";

            GraphView.MasterWidth = (int)StaticDimensions.MasterWidth;

            // Only the label and image are set to Scion here; the tree's class is left untouched.
            SelectedCharText.Text = "Scion";
            SelectedCharImage.Source = "Char0.png";



            HideNodeTooltip();
            SideFrame.IsVisible = true;

            if (StaticDimensions.TraceGL)
            {
                GLTraceView.IsVisible = true;
            }

            // Gems chosen in the sub panel are handed to the sustain panel.
            SustainGemsSubPanel.GemSelected += SustainPanelControl.OnGemSelected;

            SelectedAscendancy2Text.Text = "None";
            SelectedAscendancy2Image.Source = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

        }
        public void EnableSupporterPackUI()
        {
        }

        private void SupporterPackButon_Clicked(object sender, EventArgs e)
        {
            HideNodeTooltip();
            // The modal push is not awaited, so the handler returns before the page is shown.
            Navigation.PushModalAsync(App.SPPage);
        }

        private void ShowBeginnerTips(object sender, EventArgs e)
        {
            HideNodeTooltip();
            Navigation.PushModalAsync(App.FAQ);
        }
        
        /// <summary>
        /// Each of the three toolbar toggles closes the other two frames first, so at most one
        /// dropdown is open after any click.
        /// </summary>
        private void CharSelectClicked(object sender, EventArgs e)
        {
            HideNodeTooltip();
            ShowHideBuildFrame(false);
            ShowHideAscendancy2SelectFrame(false);
            ShowHideCharSelectFrame(!CharSelectFrame.IsVisible);
        }
        
        private void Ascendancy2SelectClicked(object sender, EventArgs e)
        {
            HideNodeTooltip();
            ShowHideBuildFrame(false);
            ShowHideCharSelectFrame(false);
            ShowHideAscendancy2SelectFrame(!Ascendancy2SelectFrame.IsVisible);
        }
        private void SaveLoadClicked(object sender, EventArgs e)
        {
            HideNodeTooltip();
            ShowHideCharSelectFrame(false);
            ShowHideAscendancy2SelectFrame(false);
            ShowHideBuildFrame(!BuildSelectFrame.IsVisible);
        }

        private void ResetClicked(object sender, EventArgs e)
        {
            HideNodeTooltip();
            App.skilltree.ResetTree("");
            AurasPanelControl.ClearAuras();
        }

        /// <summary>
        /// Closing also clears every class row's highlight and hides the ascendancy flyout, so
        /// reopening starts with nothing marked.
        /// </summary>
        public void ShowHideCharSelectFrame(bool Show)
        {
            CharSelectFrame.IsVisible = Show;
            if (Show)
                SelectedCharText.TextColor = Color.FromHex("#EAEAEA");
            else
            {
                SelectedCharText.TextColor = Color.FromHex("#78797A");
                foreach (CharListItem CLI in CharListSource)
                {
                    if (CLI.Selected)
                        CLI.Selected = false;
                }
                AscendancySelectFrame.IsVisible = false;
            }
        }

        public void ShowHideAscendancy2SelectFrame(bool Show)
        {
            Ascendancy2SelectFrame.IsVisible = Show;
            if (Show)
                SelectedAscendancy2Text.TextColor = Color.FromHex("#EAEAEA");
            else
            {
                SelectedAscendancy2Text.TextColor = Color.FromHex("#78797A");
                Ascendancy2SelectFrame.IsVisible = false;
            }
        }

        public void ShowHideBuildFrame(bool Show)
        {
            BuildSelectFrame.IsVisible = Show;
            if (Show)
                BuildManagement.TextColor = Color.FromHex("#EAEAEA");
            else
            {
                BuildManagement.TextColor = Color.FromHex("#78797A");
                // Closing the build frame always ends its edit mode.
                BuildSelectFrame.EditModeEnd();
            }
        }

        /// <summary>
        /// Resetting SelectedItem to null below raises this event again with a null item, which the
        /// guard ignores. The reset also lets the same row be tapped twice in a row.
        /// </summary>
        private void CharList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            CharListItem CharItem = e.SelectedItem as CharListItem;

            CharList.SelectedItem = null;


            foreach (CharListItem CLI in CharListSource)
            {
                if (CLI.Selected)
                    CLI.Selected = false;                
            }
            CharItem.Selected = true;
            LastSelectedChar = CharItem.ID;


            // The flyout is aligned with the tapped row, e.g. ID 2 gives 16 + 70 = 86 units.
            double ySub = 16 + (CharItem.ID * 35);
                                   
            // For the lower rows (IDs 4 to 6) the offset is measured up from the panel's bottom,
            // e.g. ID 5 gives CharPanelH - 159. The pointer triangle is flipped to the frame's
            // bottom edge.
            if (CharItem.ID > 3)
            {
                ySub = StaticDimensions.CharPanelH - 124 - ((6 - CharItem.ID) * 35);                
                ASFTriangleImage.RotationX = 180;
                ASFTriangleImage.VerticalOptions = LayoutOptions.End;
            }
            else
            {
                ASFTriangleImage.RotationX = 0;
                ASFTriangleImage.VerticalOptions = LayoutOptions.Start;
            }
            
            // The offset is scaled by UIScaleFactor and added below the dropdown's top; the X
            // position is scaled the same way.
            ySub = StaticDimensions.DropDownFromTopForChars + (ySub * StaticDimensions.UIScaleFactor);
            AbsoluteLayout.SetLayoutBounds(AscendancySelectFrame, new Rectangle((StaticDimensions.CharPanelW + 6) * StaticDimensions.UIScaleFactor, ySub, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));


            AscendancyList.ItemsSource = AscCharListSource[CharItem.ID];

            AscendancySelectFrame.IsVisible = true;
        }

        private void AscendancyList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            
            CharListItem CharItem = e.SelectedItem as CharListItem;

            CharItem.Text = CharItem.Text;

            AscendancyList.SelectedItem = null;

            // The class comes from LastSelectedChar, which the class row tap set before this list
            // was shown. Closing the frame afterwards also clears the class highlight.
            SetSelectedChar(LastSelectedChar, CharItem.Text);
            GraphViewControl.Redraw();
            ShowHideCharSelectFrame(false);
        }

        private void Ascendancy2List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            CharListItem A2SItem = e.SelectedItem as CharListItem;

            Ascendancy2List.SelectedItem = null;


            // "None" is stored as an empty class name, and the label image is cleared.
            string A2Name = (A2SItem.Text == "None")? "" : A2SItem.Text;

            App.skilltree.Ascendancy2Class = A2Name;
            GraphViewControl.Ascendancy2Class = A2Name;
            SelectedAscendancy2Text.Text = A2SItem.Text;
            SelectedAscendancy2Image.Source = (A2SItem.Text != "None") ? A2SItem.Image : null;
            // Unlike SetAscendancy2, a manual pick also opens the second-ascendancy panel in the
            // graph.
            GraphViewControl.Ascendancy2PanelOpen = true;


            GraphViewControl.Redraw();
            ShowHideAscendancy2SelectFrame(false);
        }

        /// <summary>
        /// Applies a second ascendancy by name, for example from a loaded build. Null or empty
        /// means "None"; other names are matched against the list items' text.
        /// </summary>
        public void SetAscendancy2(string Ascendancy2)
        {
            if (string.IsNullOrEmpty(Ascendancy2))
                Ascendancy2 = "None";
            CharListItem A2SItem = Ascendancy2ListSource.FirstOrDefault(p => p.Text == Ascendancy2);
            Ascendancy2List.SelectedItem = A2SItem;
            string A2Name = (Ascendancy2 == "None") ? "" : Ascendancy2;
            App.skilltree.Ascendancy2Class = A2Name;
            GraphViewControl.Ascendancy2Class = A2Name;
            SelectedAscendancy2Text.Text = Ascendancy2;
            SelectedAscendancy2Image.Source = (Ascendancy2 != "None") ? A2SItem.Image : null;
            GraphViewControl.Redraw();
        }

        /// <summary>
        /// Applies a class and optional ascendancy to the labels, the tree and the graph view. The
        /// two Replace calls split one name into two spellings: "Raider" or "Warden" both give
        /// NonRaiderAscName "Warden" for the label and list lookup, and AscendancyClass "Raider"
        /// for the tree.
        /// </summary>
        public void SetSelectedChar(int CharID, string AscendancyClass = null)
        {
            string NonRaiderAscName = null;
     



            if (AscendancyClass != null)
            {
                AscendancyClass = AscendancyClass.Replace("Raider", "Warden");
                NonRaiderAscName = AscendancyClass;
                AscendancyClass = AscendancyClass.Replace("Warden", "Raider");
            }
            CharListItem CLI = CharListSource[CharID];
            CharListItem AscCLI = AscCharListSource[CharID].FirstOrDefault(p => p.Text == NonRaiderAscName);

            // With no ascendancy, the label and image fall back to the base class.
            SelectedCharText.Text = NonRaiderAscName ?? ClassNames[CharID];
            SelectedCharImage.Source = (AscendancyClass == null) ? CLI.Image : AscCLI.Image;
          


            if (App.skilltree != null)
            {
                App.skilltree.ClassIndex = CharID;
                // Marks the class's start node active both in StartNodes and in the SkillNodes
                // entry with the same NodeID.
                App.skilltree.StartNodes[CharID].IsActive = true;
                App.skilltree.SkillNodes[App.skilltree.StartNodes[CharID].NodeID].IsActive = true;
            }

            // E.g. "Warden build" or "Ranger build".
            App.UISwitch.CurrentBuildName = (NonRaiderAscName ?? ClassNames[CharID]) + " build"; 
            App.skilltree.AscendancyClass = AscendancyClass ?? "";
            GraphViewControl.AscendancyClass = AscendancyClass ?? "";
            

            if (AscendancyClass != null)
            {
                // First throws InvalidOperationException if no node has this ascendancy with
                // AscendancyStart set, so the tree's names must match AscendancyClass.
                SkillNode AscendancyStart = App.skilltree.SkillNodes.Values.First(p => p.Ascendancy == AscendancyClass && p.AscendancyStart);
                AscendancyStart.IsActive = true;
                GraphViewControl.AscendancyPanelOpen = true;
                // Records the ascendancy's position within its class list, taken from the matched
                // list item's ID.
                App.skilltree.AscendancyIndex = AscCLI.ID;
            }

        }

        private void PasteFromClipboardButton(object sender, EventArgs e)
        {
            HideNodeTooltip();
    
                // The tree is reset using the clipboard text; the Reset button passes an empty
                // string instead.
                App.skilltree.ResetTree(DependencyService.Get<IClipboard>().Paste());


        }
        
        
        private void CopyToClipboardButton(object sender, EventArgs e)
        {
            HideNodeTooltip();
            // In GL trace mode the diagnostic log is copied instead of the build URL.
            if (StaticDimensions.TraceGL)
                DependencyService.Get<IClipboard>().Copy(App.UISwitch.GLErrors);
            else
                DependencyService.Get<IClipboard>().Copy(App.skilltree.SaveToURL());

        }
        
        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke updates the graph's search through App.UI.
            App.UI.GraphView.SearchText = e.NewTextValue;
        }

        private void CancelTextTapped(object sender, EventArgs e)
        {
            // Changing the text raises TextChanged, so the graph's search is cleared too.
            SearchEntry.Text = "";
        }

        public void ShowNodeTooltip(SkillNode node, double TapX, double TapY)
        {
            SkillInfoTooltip.ShowNodeTooltip(node, TapX, TapY);
        }

        public void HideNodeTooltip()
        {
            SkillInfoTooltip.HideNodeTooltip();
        }

        public void RefreshPointsSpent()
        {
            // E.g. "Allocated Points 50 [6] [2]": main tree points, then ascendancy points, then
            // second-ascendancy points.
            PointsSpent.Text = $"Allocated Points {App.skilltree.PointsSpent} [{App.skilltree.AscendancyPointsSpent}] [{App.skilltree.Ascendancy2PointsSpent}]";
            CharLevelLabel.Text = $"Char Level {App.skilltree.CharLevel}";
        }


        /// <summary>
        /// Give other classes access to controls named in the XAML.
        /// </summary>
        public POEGraphView GraphViewControl { get => GraphView;}
        public AurasPanel AurasPanelControl { get => aurapanel;}
        public AurasSelectSubPanel AurasSelectSubPanelControl { get => AurasSubPanel;}
        public SustainPanel SustainPanelControl { get => sustainpanel;}

        public SelectGemSubpanel SelectSupportGemSubpanelControl { get => SustainGemsSubPanel;}
        public ScrollView scroll { get => mainscroll; }


        public String SearchText
        {
            get { return SearchEntry.Text; }
            set
            {
                // The ordinal comparison skips redundant updates and change notifications.
                if (String.Equals(SearchText, value, StringComparison.Ordinal))
                    return;
                // This raises TextChanged too, so the graph receives the value twice.
                SearchEntry.Text = value;
                App.UI.GraphView.SearchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public void PopulateJewelsList()
        {
            SkillInfoTooltip.PopulateJewelsList();
        }

        public void RemoveBuildItem(BuildInfo Item)
        {
            BuildSelectFrame.Remove(Item);
        }

        public void ReloadBuilds()
        {
            BuildSelectFrame.ReloadBuilds();
        }

        /// <summary>
        /// Page scroll is forwarded so the gem sub panel can react to it.
        /// </summary>
        private void Mainscroll_OnScrolled(object sender, ScrolledEventArgs e)
        {
            App.UI.SustainGemsSubPanel.Scroll();
        }
    }

   
}
