/*
 * Builds a scrollable list with one fixed-height row for each aura in App.skilltree.Auras.Auras.
 * Each row comes from a code-built DataTemplate and is bound to its Aura. Name, reserve text,
 * colours and icon all come from bindings. A tap anywhere on a row runs the aura's OnTapCommand.
 * The rows are made once, in the constructor, from the collection as it is then.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public class AurasSelectSubPanel : ContentView
    {
        public double BottomMargin
        {
            set
            {
                // Content is assigned at the end of the constructor, so this only works after
                // construction. The value goes through DP and is divided by UIScaleFactor, as the
                // height is below.
                this.Content.Margin = new Thickness(0, 0, 0, StaticDimensions.DP(value) / StaticDimensions.UIScaleFactor);
            }
        }


        /// <summary>
        /// A field. Inside the factory, the local Grid of the same name is a separate variable that
        /// shadows it.
        /// </summary>
        DataTemplate AuraTemplate;
        public AurasSelectSubPanel()
        {
            AuraTemplate = new DataTemplate(() =>
            {
                // In each row, one recognizer is attached to the background, the icon and the
                // grid. Its command binding resolves against the row's Aura, so any of the three
                // runs the same command.
                TapGestureRecognizer gridTap = new TapGestureRecognizer();
                gridTap.SetBinding(TapGestureRecognizer.CommandProperty, "OnTapCommand");

                // name label
                LabelX name = new LabelX { LeftMargine = 5, FontSize = 15, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                name.SetBinding(Label.TextProperty, "Name");
                name.SetBinding(Label.TextColorProperty, "TextColor");
                name.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");

                // reserve label
                LabelX reserve = new LabelX { LeftMargine = 5, FontSize = 15, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                reserve.SetBinding(Label.TextProperty, "Reserve");
                reserve.SetBinding(Label.TextColorProperty, "ReserveColor");
                reserve.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");


                // image color of sustained/unsustained background
                ContentView img_bg = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                // Shares the aura's BackgroundColor with both labels, so the whole row shows the
                // sustained or unsustained colour.
                img_bg.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                img_bg.GestureRecognizers.Add(gridTap);

                // image
                Image image = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 34, WidthRequest = 34 };
                image.SetBinding(Image.SourceProperty, "Icon");
                image.GestureRecognizers.Add(gridTap);

                Grid AuraTemplate = new Grid() { Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
                AuraTemplate.BackgroundColor = Color.FromHex("#333D44");
                AuraTemplate.RowDefinitions.Add(new RowDefinition { Height = 40 });
                // The columns are 40 + 150 + 50 = 240 wide, which is the width of the outer list's
                // single column.
                AuraTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                AuraTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = 150 });
                AuraTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

                AuraTemplate.Children.Add(img_bg, 0, 0);
                AuraTemplate.Children.Add(image, 0, 0);
                AuraTemplate.Children.Add(name, 1, 0);
                AuraTemplate.Children.Add(reserve, 2, 0);

                AuraTemplate.GestureRecognizers.Add(gridTap);

                return AuraTemplate;
            });


            // One-pixel padding on each side plus the 240 column gives the 242 WidthRequest set
            // below.
            Grid GemsSelecter = new Grid() { Padding = new Thickness(1, 0, 1, 0), RowSpacing = 1, ColumnSpacing = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
            GemsSelecter.BackgroundColor = Color.FromHex("#333D44");


            GemsSelecter.ColumnDefinitions.Add(new ColumnDefinition { Width = 240 });
            var rowcount = App.skilltree.Auras.Auras.Count;
            // One 40-high row for each aura, matching the row template's height. Each aura's view
            // is placed in the row with its index.
            for (int i = 0; i < rowcount; i++)
            {
                GemsSelecter.RowDefinitions.Add(new RowDefinition { Height = 40 });
            }


            int r2 = 0;
            foreach (Aura aura in App.skilltree.Auras.Auras)
            {
                var AuraView = (View)AuraTemplate.CreateContent();
                // The binding context is set after CreateContent, so each template's bindings
                // resolve against this aura.
                AuraView.BindingContext = aura;
                AuraView.StyleId = aura.Name;
                GemsSelecter.Children.Add(AuraView, 0, r2++);  // child, col, row
            }
            this.WidthRequest = 242;
            ScrollView sv = new ScrollView();
            sv.Content = GemsSelecter;
            // The panel is as tall as the device height after the same DP and scale conversion.
            // The ScrollView holds rows that don't fit.
            this.HeightRequest = StaticDimensions.DP(StaticDimensions.DeviceHeight) / StaticDimensions.UIScaleFactor;

            this.Content = sv;
        }
    }
}
