/*
 * A floating tooltip frame that shows a tapped skill node's name and attribute lines and, for
 * jewel sockets and masteries with no active effect, lets the user pick a jewel, a jewel sub-name
 * or a mastery effect. ShowNodeTooltip stores the node in LastNode, chooses which sub-panel to
 * show and places the frame beside the tap point. The selection handlers then act on LastNode, so
 * ShowNodeTooltip must run first. Choices go through JewelManager and App.skilltree, and then the
 * graph is redrawn. Hiding moves the frame off-screen instead of changing IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PoEClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
    public partial class NodeTooltipPanel : Frame
    {
        /// <summary>
        /// The node that the selection handlers act on.
        /// </summary>
        SkillNode LastNode;
        public NodeTooltipPanel()
        {
            InitializeComponent();
            PopulateJewelsList();
        }

        public void PopulateJewelsList()
        {
            JewelManager.InitJewels();
            // "Empty" sorts first (key 1 against 2), and the rest sort by name.
            JewelsList.ItemsSource = JewelManager.Jewels.Values.
                OrderBy(p => (p.Name == "Empty" ? 1 : 2))
                .ThenBy(p => p.Name);
        }
        public void PopulateSubNameList()
        {
            // Built only on first use, so the list and its Selected flags persist. Each size-3
            // node becomes a Jewel whose Description holds the node name.
            if(SubNameList.ItemsSource == null)
                SubNameList.ItemsSource = App.skilltree.SkillNodes.Values.Where(p => p.Size == 3).OrderBy(p => p.Name).Select(p => new Jewel { Description = p.Name, Base = "" }).ToList();
        }
        public void SwitchSubNamePanel(System.Object sender, System.EventArgs e)
        {
            SubNameSubPanel.IsVisible = !SubNameSubPanel.IsVisible;
            ListSubPanel.IsVisible = !ListSubPanel.IsVisible;
            // The button text tracks the current view: "Change" means the sub-name list is about
            // to open.
            if (SubNameButton.Text == "Change")
            {
                PopulateSubNameList();
                SubNameButton.Text = "Cancel";
            }
            else
            {
                SubNameButton.Text = "Change";
            }
        }
        public void ShowSubName(Jewel jewel)
        {     
            // With no jewel, the attribute text shows. Otherwise the sub-name row replaces it
            // exactly when the jewel has a sub-name.
            if (jewel == null)
            {
                SubNameInfo.IsVisible = false;
                SubNameButton.IsVisible = false;
                NodeInfo.IsVisible = true;
            }
            else
            {
                SubNameInfo.IsVisible = jewel.HasSubName;
                SubNameButton.IsVisible = jewel.HasSubName;
                SubNameInfo.Text = jewel.SubName;
                NodeInfo.IsVisible = !jewel.HasSubName;
            }
        }
        public void HideNodeTooltip()
        {    
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(10000,10000,AbsoluteLayout.AutoSize,AbsoluteLayout.AutoSize));
        }
        public void ShowNodeTooltip(SkillNode node, double TapX, double TapY)
        {
            if(node == null)
            {
                HideNodeTooltip();
                return;
            }      
            double tw = 0;
            double th = 0;

            // Resets the sub-name controls so that a previous jewel's view does not carry over.
            SubNameInfo.IsVisible = false;
            SubNameButton.IsVisible = false;
            SubNameButton.Text = "Change";
            NodeInfo.IsVisible = true;


            LastNode = node;

            // Jewel sockets and nodes already holding a jewel get the jewel picker. An empty
            // socket is given Jewel.Empty so that the list has an entry to mark.
            if (node.Name == "Jewel Socket" || node.ContainJewel != null)
            {
                if (LastNode.ContainJewel == null)
                {
                    LastNode.ContainJewel = Jewel.Empty;
                }
                // Clears each jewel's Selected flag, marks the node's current jewel by name and
                // scrolls the list to it.
                foreach(var j in JewelManager.Jewels)
                {
                    j.Value.Selected = false;
                    JewelManager.Jewels[LastNode.ContainJewel.Name].Selected = true;

                    JewelsList.ScrollTo(LastNode.ContainJewel, ScrollToPosition.Start, false);

                }
                ShowSubName(LastNode.ContainJewel);

                // Taps reach the panel only while a picker is shown. A plain tooltip lets taps
                // pass through.
                InputTransparent = false;
                ListSubPanel.IsVisible = true;
                MasteryEffectsSubPanel.IsVisible = false;
                SubNameSubPanel.IsVisible = false;
            }
            else if (node.IsMastery && node.ActiveMasteryEffect == 0)
            {
                // A mastery whose ActiveMasteryEffect is 0 shows its effects list.
                MasteryEffectsList.ItemsSource = node.MasteryEffects;
                InputTransparent = false;
                ListSubPanel.IsVisible = false;
                MasteryEffectsSubPanel.IsVisible = true;
                SubNameSubPanel.IsVisible = false;
            }
            else
            {
                InputTransparent = true;
                ListSubPanel.IsVisible = false;
                MasteryEffectsSubPanel.IsVisible = false;
                SubNameSubPanel.IsVisible = false;
            }
            
            NodeName.Text = node.Name;

            string Descr = "";
            foreach (var line in node.Attributes)
            {
                // Each line is trimmed and ends with a newline, and no attributes gives empty
                // text.
                Descr += line.Trim() + Environment.NewLine;
            }
            NodeInfo.Text = Descr;

            // The first pass uses the fixed max width while the jewel list shows, or auto width
            // otherwise, before Width and Height are read.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(TapX, TapY, ListSubPanel.IsVisible ? StaticDimensions.NodeTooltipMaxWidth : AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Width is capped. For example, with a max of 300, a width of 420 becomes 300.
            tw = ListSubPanel.IsVisible ? StaticDimensions.NodeTooltipMaxWidth : Width;
            if (tw > StaticDimensions.NodeTooltipMaxWidth)
            {
                tw = StaticDimensions.NodeTooltipMaxWidth;
            }
            th = Height;

            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(TapX, TapY, tw, AbsoluteLayout.AutoSize));
            

            // w and h keep the unscaled size for the final bounds. The scaled tw and th are used
            // only in the edge checks.
            double w = tw, h = th;
            tw *= StaticDimensions.TooltipScaleFactor;
            th *= StaticDimensions.TooltipScaleFactor;

            double x = 0, y = 0;
            
            // The tooltip goes left of the tap by default. For example, if DP(15) is 15, TapX 500
            // and tw 200 give x = 285. That is kept unless the scaled master panel width reaches
            // past 285, in which case it moves right of the tap.
            x = TapX - tw - StaticDimensions.DP(15);
            if (x - StaticDimensions.DP(App.UI.GraphViewControl.MasterWidth) * StaticDimensions.UIScaleFactor < 0)
            {
                x = TapX + StaticDimensions.DP(15);
            }

            // The tooltip goes above the tap unless its top would fall within 20 dp of the edge.
            y = TapY - th - StaticDimensions.DP(15);
            if (y < StaticDimensions.DP(20))
            {
                y = TapY + StaticDimensions.DP(15);
            }

            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(x, y, w, h));
        }
        

        string GetJewelName(string jewel)
        {
            // Keeps the text before a '(' at index 1 or later. For example, "Foo (2)" becomes
            // "Foo", so both variants count as one jewel in the limit check.
            var i = jewel.IndexOf('(');
            if (i > 0)
            {
                return jewel.Remove(i).Trim();
            }
            return jewel;
        }


        private void OnMasteryEffectSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (MasteryEffectsList.SelectedItem == null)
                return;
            MasteryEffect SelectedEffect = (MasteryEffect)e.SelectedItem;

            // An effect is applied only if no node already has it active, so each effect is used
            // at most once in the tree.
            if (App.skilltree.SkillNodes.Values.Where(p => p.ActiveMasteryEffect == SelectedEffect.effect).Count() == 0)
            {
                LastNode.ActiveMasteryEffect = SelectedEffect.effect;
                LastNode.UnmodifiedAttributes = SelectedEffect.stats;
                LastNode.Attributes = SelectedEffect.stats;
                App.skilltree.LastTappedNode = null;
                App.skilltree.ActivateNode(LastNode.ID, true);
                HideNodeTooltip();
                App.UI.GraphViewControl.Redraw();
            }
            // Clearing the selection raises this event again, and the null check above ends that
            // call.
            MasteryEffectsList.SelectedItem = null;
            
        }
        private void OnSubNameSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (SubNameList.SelectedItem == null)
                return;
            // The jewel is taken out, its sub-name is changed, and then it is put back in by name.
            Jewel jewel = LastNode.ContainJewel;
            Jewel NewSubName = (Jewel)SubNameList.SelectedItem;
            JewelManager.TakeJewelOut(LastNode);
            jewel.SubName = NewSubName.Description;
            ((List<Jewel>)SubNameList.ItemsSource).ForEach(p => p.Selected = false);
            NewSubName.Selected = true;
            ShowSubName(jewel);
            SubNameList.SelectedItem = null;
            JewelManager.PutJewelIn(LastNode, jewel.Name);

            HideNodeTooltip();
            App.UI.GraphViewControl.Redraw();
        }
        private void OnJewelSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (JewelsList.SelectedItem == null)
                return;
            Jewel NewJewel = (Jewel)JewelsList.SelectedItem;

            if (NewJewel == LastNode.ContainJewel)
                return;

            // A positive Limit blocks a jewel when the count of jeweled nodes sharing its base
            // name equals Limit. Zero or less means no limit.
            if (NewJewel.Limit > 0)
            {
                if (NewJewel.Limit == JewelManager.JeweledNodes.Where(p => GetJewelName(p.Name) == GetJewelName(NewJewel.Name)).Count())
                {
                    JewelsList.SelectedItem = null;
                    return;
                }
            }
            string LastJewel = "";
            // A node without a jewel counts as holding "Empty" when its mark is cleared.
            if (LastNode.ContainJewel == null)
            {
                LastJewel = "Empty";
            }
            else
            {
                LastJewel = LastNode.ContainJewel.Name;
            }         
            JewelManager.Jewels[LastJewel].Selected = false;
            NewJewel.Selected = true;

            JewelsList.SelectedItem = null;
     
            JewelManager.PutJewelIn(LastNode, NewJewel.Name);
                   
            // The text is rebuilt after PutJewelIn so that it reflects the node's current
            // attributes.
            NodeName.Text = LastNode.Name;

            string Descr = "";
            foreach (var line in LastNode.Attributes)
            {
                Descr += line.Trim() + Environment.NewLine;
            }
            NodeInfo.Text = Descr;

            // A jewel with a sub-name keeps the tooltip open on the sub-name list. Any other jewel
            // closes it.
            if (NewJewel.HasSubName)
            {
                ShowSubName(NewJewel);
                SwitchSubNamePanel(null,null);
            }
            else
            {
                HideNodeTooltip();
            }

            App.skilltree.ResetWillState();
            App.skilltree.LastTappedNode = null;
            App.UI.GraphViewControl.Redraw();
        }

        
    }
}
