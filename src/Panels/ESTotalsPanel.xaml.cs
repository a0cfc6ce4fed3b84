/*
 * A collapsible content view: tapping the group label toggles the entry panel, and an entry wired
 * to EntryUnfocused that is left empty gets the text "0".
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class ESTotalsPanel : ContentView
    {
        public ESTotalsPanel()
        {
            InitializeComponent();
        }

        private void GroupLabelClicked(System.Object sender, System.EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }
        private void EntryUnfocused(System.Object sender, FocusEventArgs e)
        {
            // The cast assumes the sender is an Entry.
            Entry EntryBox = (Entry)sender;
            if (EntryBox.Text == "")
            {
                EntryBox.Text = "0";
            }
        }
    }
}
