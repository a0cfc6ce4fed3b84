/*
 * Collapsible panel of attribute entries whose section toggles when the group label is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using Keyboard = Xamarin.Forms.Keyboard;

namespace POEMate
{
	public partial class AttributesPanel : ContentView
	{
        public AttributesPanel()
        {
            InitializeComponent();
        }

        void GroupLabelClicked(object sender, EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }

        void EntryUnfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            // Only exactly empty text becomes "0" when focus is lost; null or whitespace text is
            // left unchanged.
            if (entry.Text == "")
            {
                entry.Text = "0";
            }
        }
    }
}
