/*
 * Shows a searchable list of gems beside a gem slot, with a triangle image that points at that
 * slot, and reports the chosen gem through GemSelected. Show takes the slot's position in scrolled
 * content coordinates, keeps the panel on screen and moves the triangle to make up for any
 * clamping. Scroll runs the same layout again from the stored position with the Scrolling flag
 * set, so a scroll does not clear the search or rebuild the list. Hiding tells SustainPanelControl
 * about the last slot. SetFilter lists skill gems for the main skill slot and support gems for any
 * other slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace POEMate
{
    public class GemSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// The gem whose row was tapped, taken from that row's binding context.
        /// </summary>
        public Gem SelectedGem;
    }

    public partial class SelectGemSubpanel : ContentView
    {
        public event EventHandler<GemSelectedEventArgs> GemSelected;

        public SelectGemSubpanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// -1 means no slot has been shown yet. Hiding with this id does not notify the sustain
        /// panel.
        /// </summary>
        int LastID = -1;
        Gem LastGem;
        /// <summary>
        /// The slot position before the scroll offset is subtracted, so Scroll can apply the
        /// current offset again.
        /// </summary>
        double LastPos;

        public void Scroll()
        {
            Scrolling = true;
            Show(this.IsVisible, LastID, LastPos);
            Scrolling = false;
        }

        bool Scrolling;

        public void Show(bool ShouldShow, int ID = -2, double PosY = 0)
        {
            if (ShouldShow)
            {
                // Hiding first sends the previous slot its close notification before a different
                // slot takes over.
                if (this.IsVisible && !Scrolling) Show(false, LastID, 0);
                var UnscrolledPosY = PosY;

                PosY -= App.UI.scroll.ScrollY;

                this.IsVisible = true;
                if (!Scrolling) SearchEntry.Text = "";
                LastID = ID;
                // Example, with a panel height of 200 and DP(n) = n: PosY 40 gives 40 - 100 + 5 =
                // -55, which is clamped to 5. The delta is -55 - 5 = -60, which lies inside [-95,
                // 80] and is pulled 5 toward zero to -55. The triangle then sits at 100 - 55 = 45
                // inside the panel.
                var PosYTriangle = PosY - StaticDimensions.GemSelectPanelHeight / 2 + StaticDimensions.DP(5);
                var PosYTriangleDelta = PosYTriangle;
                var DPHeight = StaticDimensions.DP(StaticDimensions.DeviceHeight);
                DPHeight += StaticDimensions.DP(StaticDimensions.AndroidNavBarHeight);
                // The usable height includes the Android navigation bar and is divided by
                // TooltipScaleFactor.
                DPHeight /= StaticDimensions.TooltipScaleFactor;

                if (PosYTriangle < 0) PosYTriangle = StaticDimensions.DP(5);
                if (PosYTriangle + StaticDimensions.GemSelectPanelHeight + StaticDimensions.DP(13) > DPHeight)
                    PosYTriangle = DPHeight - StaticDimensions.GemSelectPanelHeight - StaticDimensions.DP(13);

                // delta of 2 previous posY
                PosYTriangleDelta -= PosYTriangle;
                // limits of possible yposition fo TriangleImage
                if (PosYTriangleDelta > StaticDimensions.GemSelectPanelHeight / 2 - StaticDimensions.DP(20))
                    PosYTriangleDelta = StaticDimensions.GemSelectPanelHeight / 2 - StaticDimensions.DP(20);
                if (PosYTriangleDelta < -StaticDimensions.GemSelectPanelHeight / 2 + StaticDimensions.DP(5))
                    PosYTriangleDelta = -StaticDimensions.GemSelectPanelHeight / 2 + StaticDimensions.DP(5);
                // Pulls the triangle 5 DP back toward the panel's centre, in whichever direction
                // it was moved.
                PosYTriangleDelta -= Math.Sign(PosYTriangleDelta) * StaticDimensions.DP(5);

                if (!Scrolling) SetFilter();
                AbsoluteLayout.SetLayoutBounds(this.TriangleImage, new Rectangle(0, StaticDimensions.GemSelectPanelHeight / 2 + PosYTriangleDelta, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutBounds(this.MainListContent, new Rectangle(StaticDimensions.TriangleH, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutBounds(this, new Rectangle(StaticDimensions.MasterRightClipSide, PosYTriangle, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                LastPos = UnscrolledPosY;
            }
            else
            {
                if (!this.IsVisible) return;
                this.IsVisible = false;
                // The default ID of -2 still notifies. Only the unset id -1 skips it.
                if (ID != -1)
                    App.UI.SustainPanelControl.Show(LastID, false);
            }
        }

        void SupportGemTap_Tapped(object sender, EventArgs eventArs)
        {
            var sendgrid = (Grid)sender;
            // Each row's grid carries its Gem as the binding context.
            LastGem = (Gem)sendgrid.BindingContext;

            GemSelectedEventArgs EventArgs = new GemSelectedEventArgs();
            EventArgs.SelectedGem = LastGem;

            GemSelected?.Invoke(this, EventArgs);

            // Passes LastID so the sustain panel is told the slot is closed.
            Show(false, LastID);
        }

        public void SetFilter(string filter = "")
        {
            List<Gem> GemsList;

            List<Gem> GemsListAll = new List<Gem>();

            if (LastID == SustainPanel.MainSkillSlot)
                GemsListAll = App.skilltree.MainSkillSustain.AllSkillGems.Cast<Gem>().ToList();
            else
                GemsListAll = App.skilltree.MainSkillSustain.AllSupportGems.Cast<Gem>().ToList();

            // Shorter queries show the full list. For example, "fi" lists every gem, and "fir"
            // keeps only names that contain "fir", ignoring case.
            if (filter.Length > 2 || filter == "None")
                GemsList = GemsListAll.Where(p => p.Name.ToLower().Contains(filter.ToLower())).ToList();
            else
                GemsList = GemsListAll;

            // The list is wrapped in a refresh while a new ItemsSource is swapped in.
            this.MainList.BeginRefresh();
            this.MainList.ItemsSource = GemsList;
            this.MainList.EndRefresh();
        }

        void SearchEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetFilter(e.NewTextValue);
        }

        void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Clears the search and restores the full, unfiltered list for the current slot.
            SearchEntry.Text = "";
            SetFilter();
        }
    }
}
