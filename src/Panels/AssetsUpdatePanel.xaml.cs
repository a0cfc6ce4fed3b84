/*
 * Collapsible panel that toggles its entry section when the group label is tapped and, on request,
 * starts a skill-tree asset download.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;

namespace POEMate
{
	public partial class AssetsUpdatePanel : ContentView
	{
        public AssetsUpdatePanel()
        {
            InitializeComponent();
        }

        void GroupLabelClicked(object sender, EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }

        void Update_Tap(object sender, EventArgs e)
        {
            // The label and spinner switch to a downloading state before the shared updater is
            // asked to fetch the new assets version.
            UpdateButton.Text = "Downloading";
            UpdatingIndicator.IsVisible = true;
            UpdatingIndicator.IsRunning = true;

            App.SkillTreeAssetsUpdater.UpdateAssetsVersion();
        }
    }
}
