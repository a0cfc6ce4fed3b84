using System;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace POEMate
{
    public partial class SustainPanel : ContentView
    {
        /// <summary>
        /// Slot ID for the main gem, kept apart from the support slot indexes 0..Count-1.
        /// </summary>
        public const int MainSkillSlot = 99;
        int ActiveSlot = -1;

        public SustainPanel()
        {
            InitializeComponent();
            SkillTree.SustainLocator.SupportGems.CollectionChanged += SupportGems_CollectionChanged;
            BuildSlots();
        }

        void BuildSlots()
        {
            Sustain sustain = SkillTree.SustainLocator;
            Slots.Children.Clear();
            Slots.Children.Add(MakeSlot(MainSkillSlot, sustain.MainGem));
            for (int i = 0; i < sustain.SupportGems.Count; i++)
            {
                Slots.Children.Add(MakeSlot(i, sustain.SupportGems[i]));
            }
        }

        View MakeSlot(int slot, Gem gem)
        {
            View view = (View)((DataTemplate)Resources["SlotTemplate"]).CreateContent();
            // The slot number is stored as text; SlotView and SlotTapped read it back.
            view.ClassId = slot.ToString();
            view.BindingContext = gem;
            return view;
        }

        View SlotView(int slot)
        {
            return Slots.Children.FirstOrDefault(p => p.ClassId == slot.ToString());
        }

        void SupportGems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Replace updates one slot's binding. Any other change rebuilds every slot.
            if (e.Action == NotifyCollectionChangedAction.Replace)
                UpdateGemInSlot(e.NewStartingIndex, (Gem)e.NewItems[0]);
            else
                BuildSlots();
        }

        public void UpdateGemInSlot(int slot, Gem gem)
        {
            View view = SlotView(slot);
            if (view != null)
                view.BindingContext = gem;
        }

        public void Show(int slot, bool show)
        {
            View view = SlotView(slot);
            if (view == null)
                return;
            if (show)
            {
                double y = 0;
                // Sums offsets up to the enclosing ScrollView, giving a position in scrolled
                // content. SelectGemSubpanel.Show then subtracts ScrollY.
                for (Element e = view; e != null && !(e is ScrollView); e = e.Parent)
                {
                    if (e is VisualElement ve)
                        y += ve.Y;
                }
                App.UI.SelectSupportGemSubpanelControl.Show(true, slot, y);
                ActiveSlot = slot;
            }
            else if (ActiveSlot == slot)
            {
                ActiveSlot = -1;
            }
            view.BackgroundColor = Xamarin.Forms.Color.FromHex(show ? "#353F46" : "#232D34");
        }

        public void OnGemSelected(object sender, GemSelectedEventArgs e)
        {
            Sustain sustain = SkillTree.SustainLocator;
            Gem gem = e.SelectedGem;
            // A null gem, "None" or an unknown name clears the slot with an empty gem.
            bool none = gem == null || gem.Name == "None" || !POEGem.Gems.ContainsKey(gem.Name);
            if (ActiveSlot == MainSkillSlot)
            {
                sustain.SetMainSkillGem(none ? new SkillGem() : new SkillGem(POEGem.Gems[gem.Name], gem.Level, gem.Quality));
                UpdateGemInSlot(MainSkillSlot, sustain.MainGem);
            }
            else if (ActiveSlot >= 0 && ActiveSlot < sustain.SupportGems.Count)
            {
                // The slot view is refreshed through SupportGems_CollectionChanged, not updated
                // directly as the main gem is.
                sustain.SupportGems[ActiveSlot] = none ? new SupportGem() : new SupportGem(POEGem.Gems[gem.Name], gem.Level, gem.Quality);
            }
        }

        void SlotTapped(object sender, EventArgs e)
        {
            Show(int.Parse(((View)sender).ClassId), true);
        }

        void GroupLabelClicked(object sender, EventArgs e)
        {
            EntryPanel.IsVisible = !EntryPanel.IsVisible;
        }

        void CheckBox_Clicked(object sender, EventArgs e)
        {
            RectCheckbox checkmark = (RectCheckbox)((StackLayout)sender).Children[0];
            checkmark.Checked = !checkmark.Checked;
        }

        void EntryUnfocused(object sender, FocusEventArgs e)
        {
            Entry entry = (Entry)sender;
            // An emptied entry falls back to "0".
            if (entry.Text == "")
                entry.Text = "0";
        }
    }
}
