/*
 * A collapsible content view whose group label tap shows or hides its entry panel.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class BanditRewardsPanel : ContentView
    {
        public BanditRewardsPanel()
        {
            InitializeComponent();
        }

        private void GroupLabelClicked(System.Object sender, System.EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }
    }
}
