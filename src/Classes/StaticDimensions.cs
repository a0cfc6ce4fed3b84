/*
 * Holds the app's global layout sizes, fonts and scale factors as mutable statics, plus dp and
 * pixel conversions based on AndroidDPI. NormalizeDimensions needs AndroidWidth, AndroidDPI,
 * IsPhone, IsMiniTablet and IOS7 set beforehand. It derives the scale factors from the screen
 * width and multiplies many sizes in place, so calling it twice would scale them twice.
 */
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace POEMate
{
    public static class StaticDimensions
    {
        public static double AndroidWidth;
        public static double AndroidHeight;
        public static double AndroidDPI;
        public static double AndroidNavBarHeight;

        /// <summary>
        /// Converts pixels to density-independent units at 160 dp per inch: 1080 px at 480 DPI
        /// gives 360. AndroidDPI must be set first; zero yields infinity or NaN.
        /// </summary>
        public static double DP(this double px)
        {
            return (px *160) / AndroidDPI ;
        }

        /// <summary>
        /// Inverse of DP: 360 dp at 480 DPI gives 1080 px.
        /// </summary>
        public static double PX(this double dp)
        {
            return (dp * AndroidDPI)/160 ;
        }

        public static double iOSScale = 1d;  //no need for iOS version but constant must be declared
        public static double AdBannerHeight = 0;
        public static double AdBannerWidth = 0d;
        public static double MasterWidth = 300;
        public static double MasterRightClipSide;
        public static GridLength SquareGridCell=40;
        public static double BaseSquare = 40;
        public static int BaseSquareInt = 40;
        public static double PanelHeader = 41;
        public static int PanelHeaderInt = 41;
        public static double SearchEntryW=200;
        public static double CharPanelH = 280;
        public static double CharPanelW = 140;
        public static double SavePanelH=300;
        public static double SavePanelRightColumn=80;
        public static GridLength PseudoSettingsCellH=35;
        public static GridLength PseudoSettingsCellW=55;
        public static GridLength EntryCellW=50;
        public static GridLength UpperBarLevelCellW=150;
        public static GridLength UpperBarPointsCellW=190;
        public static double BanditSwitchH=120;
        public static double WeaponSelectSwitchH=62;
        public static double LeftListTextMargine = 10;
        public static GridLength MargineCell= 10;
        public static double ListFontSize=14;
        public static double EntryFontSize=16;
        public static double PlusMinusW=12;
        public static string ListFontName="Roboto-Light";
        public static string BaseFontName="Roboto";
        public static double TriangleH=8;
        public static double NodeTooltipMaxWidth = 355;
        public static double FontSize10= 10;
        public static double FontSize15= 15;
        public static double FontSize18= 18;
        public static double FontSize14= 14;
        public static double Padding5 = 5;
        public static double Padding10= 10;
        public static double Padding20= 20;
        public static double Padding30 = 30;
        public static double Padding100= 100;
        public static double DropDownFromTop=122;
        public static double DropDownFromTopForChars=82;
        public static GridLength PackItemTextHeight = 40;
        public static double BuyHeight = 50;
        public static double BuyWidth = 200;
        public static double SplashLogoSize = 400;
        public static double GemSelectPanelHeight=300;
        public static double IOSWidth = 1024;
        public static double IOSHeight = 768;
        public static double IOSDPI = 132;
        public static double UIScaleFactor = 1.0d;
        public static double DeviceWidth;
        public static double DeviceHeight;
        public static double ElementsScaleFactor = 1.0d;
        public static double TooltipScaleFactor = 0.9d;
        public static double ReverseUIFactor = 1.0d;
        public static double ScaleAnchor = 0.5;
        public static double IOS7PopupScaleAnchor = 0.5; //IOS7 popups kept instapping when PopUpButton pressed
        public static double IOS7BuildsXScaleAnchor = 0.5;
        public static double IPhoneMovingPanelAnchor = 0.5; //IPhone needs different scale factor
        public static bool IsPhone = false;
        public static bool IsMiniTablet = false;
        public static bool IOS7 = false;
        public static bool TraceGL = false;
        public static Dictionary<string,Typeface> Fonts = new Dictionary<string, Typeface> { };


        static double wFactor;
        static double hFactor;

        public static void NormalizeDimensions()
        {
            // Starts from the unscaled master width so the multiplication further down applies
            // once to the base value.
            MasterRightClipSide = MasterWidth;

            ListFontName = "RobotoLight.ttf";
            BaseFontName = "RobotoRegular.ttf";

            // Screens denser than 3 are treated as non-phone regardless of the flag set earlier.
            if(DeviceDisplay.MainDisplayInfo.Density>3)
            {
                IsPhone = false;
            }

            if(IsPhone)
            {
                ListFontName = "RobotoRegular.ttf";
            }

            // Fonts are keyed by file name; on a phone both names are the regular file, so the
            // dictionary holds a single entry.
            Fonts[ListFontName] = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Resources.Assets,ListFontName);
            Fonts[BaseFontName] = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Resources.Assets,BaseFontName);
            // Width in dp against IOSWidth, 1024 by default: 360 dp gives about 0.352.
            UIScaleFactor = AndroidWidth.DP() / (float)IOSWidth;

            // Wide screens are capped at 1 and keep the existing ScaleAnchor; narrower ones get a
            // new anchor chosen by IOS7.
            if (UIScaleFactor >= 1)
            {
                UIScaleFactor = 1;
                
            }
            else
            {
                ScaleAnchor = IOS7 ? 0.37037037037037035d : 0;
            }

            // The popup anchors follow ScaleAnchor unless IOS7 pins them to 0.
            IOS7PopupScaleAnchor = ScaleAnchor;
            IOS7BuildsXScaleAnchor = ScaleAnchor;

            if (IOS7)
            {
                IOS7PopupScaleAnchor = 0;
                IOS7BuildsXScaleAnchor = 0;
            }

            // ElementsScaleFactor takes the factor before the phone boost below, so element sizes
            // use the plain width ratio while UIScaleFactor and tooltips get the extra
            // multipliers. With 0.352, tooltips become 0.9 × 0.352 ≈ 0.316, and on a phone ≈ 0.475
            // with UIScaleFactor ≈ 0.422.
            TooltipScaleFactor = TooltipScaleFactor * UIScaleFactor;
            ElementsScaleFactor = UIScaleFactor;
            IPhoneMovingPanelAnchor = IOS7PopupScaleAnchor;

            if (IsPhone)
            {
                TooltipScaleFactor = TooltipScaleFactor * 1.5d;
                UIScaleFactor = UIScaleFactor * 1.2d;
                IPhoneMovingPanelAnchor = 0.37037037037037035d;
            }
            else
            {
                // Mini tablets enlarge only tooltips, and only when not a phone.
                if (IsMiniTablet)
                {
                    TooltipScaleFactor = TooltipScaleFactor * 1.25d;
                }
            }


            // Everything below uses the final UIScaleFactor or ElementsScaleFactor, so these lines
            // must stay after the adjustments above.
            MasterRightClipSide = MasterRightClipSide * UIScaleFactor;
            // Reciprocal for undoing the scale, e.g. about 2.37 for 0.422.
            ReverseUIFactor = 1 / UIScaleFactor;
            DropDownFromTop = DropDownFromTop * UIScaleFactor;
            DropDownFromTopForChars = DropDownFromTopForChars * UIScaleFactor;
            FontSize14= FontSize14  * ElementsScaleFactor; 
            FontSize15= FontSize15  * ElementsScaleFactor;
            FontSize18= FontSize18  * ElementsScaleFactor;
            Padding10= Padding10 * ElementsScaleFactor;
            Padding20= Padding20 * ElementsScaleFactor;
            Padding30= Padding30 * ElementsScaleFactor;
            Padding100= Padding100 * ElementsScaleFactor;  
            // The GridLength is rebuilt from its scaled Value as an absolute length.
            PackItemTextHeight= PackItemTextHeight.Value * ElementsScaleFactor;
            BuyHeight = BuyHeight * ElementsScaleFactor;
            BuyWidth = BuyWidth * ElementsScaleFactor;
        }
    }
}
