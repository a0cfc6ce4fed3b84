using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class AurasPanel : ContentView
    {
        /// <summary>
        /// Each CreateContent call builds one aura row. Every binding path resolves against the
        /// Aura set as that row's BindingContext.
        /// </summary>
        DataTemplate AuraTemplate;

        public AurasPanel ()
		{
			InitializeComponent ();


            //Define the AuraTemplate.  This is what the aura looks like when it is displayed in the main aura panel.
            AuraTemplate = new DataTemplate(() =>
            {
                //A shared taponclick gesture that is added to all interactive parts of the template.
                TapGestureRecognizer ExpandGem = new TapGestureRecognizer();
                //All parts of the aura display panel will call the command defined here, so one command needs to handle them all.
                ExpandGem.SetBinding(TapGestureRecognizer.CommandProperty, "GemDetailExpandCommand");


                //The name of the gem.
                LabelX AuraLabel = new LabelX
                {
                    LeftMargine = 5,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#232D34"), TextColor = Color.FromHex("#EAEAEA")
                };
                // The text colour and background are bound rather than fixed, so the Aura's
                // selected-state properties restyle the row without rebuilding it.
                AuraLabel.SetBinding(Label.TextProperty, "Name");
                AuraLabel.SetBinding(Label.TextColorProperty, "SelectedGemTextColor");
                AuraLabel.SetBinding(BackgroundColorProperty, "SelectedGemBackgroundColor");

                LabelX ReserveLabel = new LabelX
                {
                    LeftMargine = 5,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#232D34"),
                };
                ReserveLabel.SetBinding(Label.TextProperty, "Reserve");
                ReserveLabel.SetBinding(Label.TextColorProperty, "SelectedGemReserveColor");
                ReserveLabel.SetBinding(BackgroundColorProperty, "SelectedGemBackgroundColor");

                //A shared taponclick gesture that is added to all interactive parts of the template.
                ReserveLabel.GestureRecognizers.Add(ExpandGem);


                //Background color or these should change when it is selected.
                ContentView BGLabelLeft = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#232D34")
                };
                // The plain background views track the same selected colour as the labels, so the
                // whole header changes together.
                BGLabelLeft.SetBinding(BackgroundColorProperty, "SelectedGemBackgroundColor");

                //A shared taponclick gesture that is added to all interactive parts of the template.
                BGLabelLeft.GestureRecognizers.Add(ExpandGem);

                ContentView BGLabelRight = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor =Color.FromHex("#232D34") 
                };
                BGLabelRight.SetBinding(BackgroundColorProperty, "SelectedGemBackgroundColor");

                //A shared taponclick gesture that is added to all interactive parts of the template.
                BGLabelRight.GestureRecognizers.Add(ExpandGem);


                //Icon of the gem.
                Image GemIcon = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 38,
                    WidthRequest = 38,
                };
                GemIcon.SetBinding(Image.SourceProperty, "Icon");

                //A shared taponclick gesture that is added to all interactive parts of the template.
                GemIcon.GestureRecognizers.Add(ExpandGem);


                //Holds a label and a widget for the level on the gem detail panel.
                LabelX GemLevelLabelName = new LabelX {LeftMargine = 10, Text = "Gem Level", WidthRequest = 160, FontSize = 15, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.FromHex("#232D34"), TextColor=Color.FromHex("#939496")};

                Entry GemLevelSelector = new Entry { BackgroundColor =Color.FromHex("#A2A6A2"), TextColor=Color.FromHex("#232D34"), VerticalOptions = LayoutOptions.Center, WidthRequest = 50, HeightRequest=30 };
                // An emptied box is set back to "0" when it loses focus (see EntryUnfocused), so
                // the two-way binding is not left on empty text.
                GemLevelSelector.Unfocused += this.EntryUnfocused;
                GemLevelSelector.SetBinding(Entry.TextProperty, "Level", BindingMode.TwoWay);

                StackLayout GemLevelSS = new StackLayout();
                GemLevelSS.Padding = new Thickness(0, 0, 0, 0);
                GemLevelSS.Spacing = 10;
                GemLevelSS.Orientation = StackOrientation.Horizontal;
                GemLevelSS.HeightRequest = 40;
                GemLevelSS.BackgroundColor = Color.FromHex("#232D34");
                GemLevelSS.VerticalOptions = LayoutOptions.FillAndExpand;

                // Shown only while the Aura's LevelVisible is true.
                GemLevelSS.SetBinding(IsVisibleProperty, "LevelVisible", BindingMode.TwoWay);



                GemLevelSS.Children.Add(GemLevelLabelName);
                GemLevelSS.Children.Add(GemLevelSelector);


                LabelX GemCurseLabelName = new LabelX { LeftMargine = 10, Text = "Number of curses", WidthRequest = 160, FontSize = 15, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.FromHex("#232D34"), TextColor = Color.FromHex("#939496") };

                Entry GemCurseData = new Entry { BackgroundColor = Color.FromHex("#A2A6A2"), TextColor = Color.FromHex("#232D34"), VerticalOptions = LayoutOptions.Center, WidthRequest = 50, HeightRequest = 30 };
                GemCurseData.Unfocused += this.EntryUnfocused;
                GemCurseData.SetBinding(Entry.TextProperty, "NumberOfCurses", BindingMode.TwoWay);

                StackLayout GemCurseSS = new StackLayout();
                GemCurseSS.Padding = new Thickness(0, 0, 0, 0);
                GemCurseSS.Spacing = 10;
                GemCurseSS.Orientation = StackOrientation.Horizontal;
                GemCurseSS.HeightRequest = 40;
                GemCurseSS.BackgroundColor = Color.FromHex("#232D34");
                GemCurseSS.VerticalOptions = LayoutOptions.FillAndExpand;

                // Shown only while the Aura's CursesVisible is true. The curse count follows the
                // same empty-to-"0" rule.
                GemCurseSS.SetBinding(IsVisibleProperty, "CursesVisible", BindingMode.TwoWay);



                GemCurseSS.Children.Add(GemCurseLabelName);
                GemCurseSS.Children.Add(GemCurseData);


                //Holds the icon for the detail toggle arrow.
                Image ExpandIcon = new Image
                {
                    HeightRequest = 12,
                    WidthRequest = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                ExpandIcon.SetBinding(Image.SourceProperty, "UpDownArrowIcon");
                // The arrow hides when GemDetailsVisible is false, leaving only the column's
                // background.
                ExpandIcon.SetBinding(IsVisibleProperty, "GemDetailsVisible");


                //A shared taponclick gesture that is added to all interactive parts of the template.
                ExpandIcon.GestureRecognizers.Add(ExpandGem);

                ContentView ExpandIconWrapper = new ContentView { Content = ExpandIcon };
                ExpandIconWrapper.Padding = new Thickness(0, 0, 0, 3);

                // The top description panel that is always shown.
                Grid GemDescPanel = new Grid();
                GemDescPanel.Padding = new Thickness(0, 1, 0, 0);
                GemDescPanel.RowSpacing = 1;
                GemDescPanel.ColumnSpacing = 0;
                GemDescPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
                GemDescPanel.BackgroundColor = Color.FromHex("#333D44");
                // Four fixed columns: icon 46, name 154, reserve 60 and arrow 40, so the header is
                // 300 wide with one row 46 high.
                GemDescPanel.RowDefinitions.Add(new RowDefinition { Height = 46 });
                GemDescPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = 46 });
                GemDescPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = 154 });
                GemDescPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                GemDescPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });

                // Within a cell, later children draw above earlier ones. Each background therefore
                // goes in before the icon or arrow that shares its cell.
                GemDescPanel.Children.Add(BGLabelRight, 0, 0);
                GemDescPanel.Children.Add(GemIcon, 0,0);
                GemDescPanel.Children.Add(AuraLabel, 1, 0);
                GemDescPanel.Children.Add(ReserveLabel, 2, 0);
                GemDescPanel.Children.Add(BGLabelLeft, 3, 0);
                GemDescPanel.Children.Add(ExpandIconWrapper, 3, 0);

                // The header grid carries the same recognizer as its parts; the name label has
                // none of its own.
                GemDescPanel.GestureRecognizers.Add(ExpandGem);

                // The upper row of controls for choosing the active state or inactive state.
                MultiStateSwitch ChosenGem = new MultiStateSwitch
                {
                    Rows = 1,
                    HeightRequest = 40,
                    Style = (Style)Application.Current.Resources["MultiswitchDeselectedStyle"],
                    SelectedButtonStyle = (Style)Application.Current.Resources["MultiswitchSelectedStyle"],
                };

                ChosenGem.SetBinding(MultiStateSwitch.ItemsProperty, "GemItems");
                // GemItemIndex is two-way, so choosing a button writes the choice back to the
                // Aura.
                ChosenGem.SetBinding(MultiStateSwitch.SelectedIndexProperty, "GemItemIndex", BindingMode.TwoWay);



                // A heading that describes the details shown on the lower row of the multiswitch
                Grid GridChosenBottom = new Grid
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    ColumnSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(30)}
                }
                };
                // Header columns 0 to 2 line up with the Enlighten, BM and Empower entries in
                // columns 0 to 2 of GridLower.
                GridChosenBottom.Children.Add(new LabelX { Text = "Enlighten lvl", FontSize = 13, Style = (Style)Application.Current.Resources["SubHeaderLabelStyle"] }, 0, 0);
                GridChosenBottom.Children.Add(new LabelX { Text = "BM lvl", FontSize = 13, Style = (Style)Application.Current.Resources["SubHeaderLabelStyle"] }, 1, 0);
                GridChosenBottom.Children.Add(new LabelX { Text = "Empower lvl", FontSize = 13, Style = (Style)Application.Current.Resources["SubHeaderLabelStyle"] }, 2, 0);


                // The lower row of controls for choosing the enlighten/BM/empower level when it is slotted as active.
                Entry EnlightenData = new Entry { BackgroundColor = Color.FromHex("#A2A6A2"), TextColor = Color.FromHex("#232D34"), VerticalOptions = LayoutOptions.Center, HeightRequest = 30 };
                EnlightenData.Unfocused += this.EntryUnfocused;
                // The three level entries bind two-way to the Aura and share the empty-to-"0"
                // rule.
                EnlightenData.SetBinding(Entry.TextProperty, "EnlightenLevel", BindingMode.TwoWay);

                Entry BMData = new Entry { BackgroundColor = Color.FromHex("#A2A6A2"), TextColor = Color.FromHex("#232D34"), VerticalOptions = LayoutOptions.Center, HeightRequest = 30 };
                BMData.Unfocused += this.EntryUnfocused;
                BMData.SetBinding(Entry.TextProperty, "BloodMagicLevel", BindingMode.TwoWay);

                Entry EmpowerData = new Entry { BackgroundColor = Color.FromHex("#A2A6A2"), TextColor = Color.FromHex("#232D34"), VerticalOptions = LayoutOptions.Center, HeightRequest = 30 };
                EmpowerData.Unfocused += this.EntryUnfocused;
                EmpowerData.SetBinding(Entry.TextProperty, "EmpowerLevel", BindingMode.TwoWay);


                Grid GridLower = new Grid
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    ColumnSpacing = 1,
                    RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(30)}
                }
                };
                GridLower.Children.Add(EnlightenData, 0, 0);
                GridLower.Children.Add(BMData, 1, 0);
                GridLower.Children.Add(EmpowerData, 2, 0);


                ContentView GridSplit = new ContentView
                {
                    BackgroundColor = Color.FromHex("#353F46"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 5
                };

                // The order here is the top-to-bottom order of the expanded details.
                StackLayout StackChosenLower = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                    Children =
                    {
                        GemLevelSS,
                        GemCurseSS,
                        ChosenGem,
                        GridChosenBottom,
                        GridLower,
                        GridSplit
                    }
                };

                // The details block shows only while the Aura's GemDetailsExpanded is true; the
                // header above it always shows.
                StackChosenLower.SetBinding(IsVisibleProperty, "GemDetailsExpanded");


                StackLayout OuterWrapper = new StackLayout
                {
                    Padding= new Thickness(0,0,0,0),
                    Spacing = 0,
                    Children =
                    {
                        GemDescPanel,
                        StackChosenLower
                    }
                };                

                // Each call returns new controls. Only the tap recognizer is shared, and only
                // within one row.
                return OuterWrapper;
            });
        }


        /// <summary>
        /// Adds a new aura to the main gem selection panel.
        /// </summary>
        /// <param name="Name">The name of the aura to add</param>
        public void AddAura(string Name)
        {
            //Don't add something that's already added.
            if (ActiveAuras.Children.Count(p => p.StyleId == Name) > 0)
            {
                return;
            }

            //Grab our aura from the skilltree.
            Aura aura = App.skilltree.Auras.Auras.First(p => p.Name == Name);

            // The First lookup throws InvalidOperationException for a name not among the
            // skilltree's auras. Each row is built fresh from the template; nothing is reused from
            // removed rows.
            View NewAura = (View)(AuraTemplate.CreateContent());

            //Bind the new control to the aura.
            NewAura.BindingContext = aura;
            // StyleId holds the aura name and is the key that AddAura and RemoveAura match on,
            // which keeps at most one row per name.
            NewAura.StyleId = aura.Name;
            ActiveAuras.Children.Add(NewAura);
        }

        /// <summary>
        /// Removes a single gem from the main gem selection display.  
        /// </summary>
        /// <param name="Name">The name of the gem to remove</param>
        public void RemoveAura(string Name)
        {
            if (ActiveAuras.Children.Count(p => p.StyleId == Name) == 0)
            {
                return;
            }

            // A missing name returns early. Because AddAura keeps names unique, removing the first
            // match removes the only one.
            ActiveAuras.Children.Remove(ActiveAuras.Children.First(p => p.StyleId == Name));
        }


        /// <summary>
        /// Re-syncs the main gem selection panel by removing all the children, and adding it back from the skilltree's auras.
        /// </summary>
        public void SyncAuras()
        {
            // Every row is dropped and only Active auras are added back, in the skilltree's order.
            // Expanded state lives on each Aura, so it survives the rebuild.
            ActiveAuras.Children.Clear();
            foreach (Aura aura in App.skilltree.Auras.Auras.Where(p => p.Active))
            {
                //Add the gems back into the main view.
                AddAura(aura.Name);
            }
        }

        /// <summary>
        /// Clears all the children out of the aura control.  Done mostly when it's going to be hidden anyway so it doesn't need to be constantly updated.
        /// </summary>
        public void ClearAuras()
        {
            ActiveAuras.Children.Clear();
        }

        private void GroupLabelClicked(object sender, EventArgs e)
        {
            // Hiding the group also hides the aura selection sub panel and resets its toggle
            // styling. Showing the group leaves the sub panel as it was.
            AurasSubPanel.IsVisible = !AurasSubPanel.IsVisible;

            //If we are hiding the panel, reset the buttons that may have been enabled to show it.
            if (!AurasSubPanel.IsVisible)
            {
                ShowHideAuraSubPanel(false);
            }
        }

        private void EntryUnfocused(object sender, FocusEventArgs e)
        {
            // Shared by every numeric entry in the template; the cast requires the sender to be an
            // Entry.
            Entry gemlevelbox = (Entry)sender;
            // Only an exactly empty string is replaced. Whitespace and null pass through
            // unchanged.
            if (gemlevelbox.Text == "")
            {
                gemlevelbox.Text = "0";
            }
        }

        public void Collapse()
        {
            AurasSubPanel.IsVisible = false;
        }

        /// <summary>
        /// Shows or hides the aura selection sub panel and gives the toggle label and arrow the
        /// matching highlighted or plain look.
        /// </summary>
        public void ShowHideAuraSubPanel(bool Show)
        {
            App.UI.AurasSelectSubPanelControl.IsVisible = Show;
            if(Show)
            {
                SubPanelToggle.TextColor = Color.FromHex("#EAEAEA");
                ArrowIcon.Source = "ArrowRightHighlighted.png";
                return;
            }
            SubPanelToggle.TextColor = Color.FromHex("#ABB0B6");
            ArrowIcon.Source = "ArrowRight.png";
        }

        private void ShowAuraSubPanel(object sender, EventArgs e)
        { 
            // Toggles from the sub panel's current visibility rather than from a stored flag.
            ShowHideAuraSubPanel(!App.UI.AurasSelectSubPanelControl.IsVisible);
        }
    }

}
