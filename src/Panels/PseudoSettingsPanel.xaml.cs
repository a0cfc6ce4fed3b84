/*
 * A collapsible content view: the group label toggles the entry panel, and tapping a checkbox row
 * flips the checked state of the RectCheckbox inside it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class PseudoSettingsPanel : ContentView
    {
        public PseudoSettingsPanel()
        {
            InitializeComponent();
        }

        private void GroupLabelClicked(System.Object sender, System.EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }
        private void CheckBox_Clicked(System.Object sender, System.EventArgs e)
        {
            // The sender is expected to be a StackLayout whose first child is a RectCheckbox, so a
            // tap anywhere on the row toggles it.
            var panel = sender as StackLayout;
            var checkmark = panel.Children[0] as RectCheckbox;
            checkmark.Checked = !checkmark.Checked;           
        }
    }
}
