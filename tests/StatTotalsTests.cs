/*
 * Checks how allocated nodes, gear entries and settings feed the side panel's stat groups, pseudo
 * totals and life, mana and ES totals. Panels are found by the runtime type name of a ContentView
 * under App.UI, and controls inside them by x:Name. Group reads the List<AttributeSum> a group's
 * drawn list was given. Pseudo reads one value from the Pseudo Totals group, and LaunchAs starts
 * an empty tree of another class. The last tests call ParseAttribute, the private AddStatToTotals
 * and AttributeFlags.Match directly, without the UI.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NControl.Abstractions;
using POEMate;
using Xamarin.Forms;
using Xunit;
using A = POEMate.AttackType;
using C = POEMate.WeaponComposition;
using Cat = POEMate.PseudoCategory;
using D = POEMate.DamageType;
using W = POEMate.WeaponType;

namespace POEMate.Tests
{
    public class StatTotalsTests
    {
        static T In<T>(string panel, string name) where T : Element =>
            App.UI.Descendants().OfType<ContentView>().First(v => v.GetType().Name == panel).FindByName<T>(name);

        static string Label(string panel, string name) => In<Label>(panel, name).Text;

        // The side panel's list of a group's stats (the StatValueStaticList in the group's cell), and the stats it draws.
        static NControlView GroupList(string title) =>
            (NControlView)App.UI.Descendants().OfType<ListView>().First(l => l.HasUnevenRows).Cells.OfType<ViewCell>()
                .First(c => ((AttributeGroup)c.BindingContext).Title == title).View.Descendants().First(v => v.GetType().Name == "StatValueStaticList");

        static List<AttributeSum> Group(string title)
        {
            var list = GroupList(title);
            // Source is read by reflection, so renaming that property breaks this at run time, not
            // at compile time.
            return (List<AttributeSum>)list.GetType().GetProperty("Source").GetValue(list);
        }

        /// <summary>
        /// A stat missing from the group reads as 0, the same as a listed 0.
        /// </summary>
        static double Pseudo(string key) => Group("Pseudo Totals").FirstOrDefault(s => s.Text == key)?.Value ?? 0;

        static void TapSetting(string name)
        {
            var row = (View)In<RectCheckbox>("PseudoSettingsPanel", name).Parent;
            // The tap goes to the checkbox's parent row, the view that carries the tap recognizer.
            row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row);
        }

        static SkillTree LaunchAs(int classIndex)
        {
            AppHost.Launch();
            if (classIndex != 0) // the default build is a Scion's
            {
                // Resets to an empty build before switching class, so no Scion nodes carry over.
                App.skilltree.ResetTree("");
                App.skilltree.ClassIndex = classIndex;
            }
            return App.skilltree;
        }

        [Fact]
        public void AllocatingALifeNodeShowsInTheLifeGroupAndTheLifeTotal()
        {
            AppHost.Launch();
            Assert.Empty(Group("Life"));
            // With no Life stats the panel shows 89. One +10 Life node raises it to 111.
            Assert.Equal("89", Label("LifeTotalsPanel", "TotalLifeLabel"));

            App.skilltree.ActivateNode(2001, true);
            var life = Assert.Single(Group("Life"));
            Assert.Equal(("+ to maximum Life", 10.0), (life.Text, life.Value));
            Assert.Equal("111", Label("LifeTotalsPanel", "TotalLifeLabel"));

            var gear = In<Entry>("LifeTotalsPanel", "GearLife");
            gear.Text = "";
            // Emptying the gear field and leaving it writes 0 back into it.
            gear.Unfocus();
            Assert.Equal("0", gear.Text);

            App.skilltree.DeactivateNode(2001, true);
            Assert.Empty(Group("Life"));
            Assert.Equal("89", Label("LifeTotalsPanel", "TotalLifeLabel"));

            var header = App.UI.Descendants().OfType<LifeTotalsPanel>().First().Descendants().OfType<DrawerHeader>().First();
            // A tap on the drawer header hides the panel's entry rows.
            header.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(header);
            Assert.False(In<StackLayout>("LifeTotalsPanel", "EntryPanel").IsVisible);
        }

        [Fact]
        public void AGroupsListDrawsEachStatBesideItsValueAndWrapsLongTexts()
        {
            var tree = LaunchAs(3);
            tree.ActivateNode(2305, true);
            var offence = GroupList("Offence");
            // device pixels at density 2: the text from the 10 margin, the value in the last 40 of the 300 wide list
            Assert.Equal(new[] { ("4", 520.0, 10.0), ("% increased Cast Speed", 20.0, 10.0) }, offence.Drawn.Texts.Select(t => (t.Text, t.Frame.X, t.Frame.Y)));
            double oneRow = offence.HeightRequest;

            tree.ActivateNode(2302, true);
            var lines = offence.Drawn.Texts.Select(t => t.Text).ToList();
            // A long stat wraps: its remainder is drawn as the next text.
            Assert.Equal("for Spells", lines[lines.IndexOf("% increased Critical Strike Chance") + 1]);
            Assert.Equal(1 + 2, offence.Drawn.Paths.Count); // the background and a separator between each two rows
            // The second row makes the list ask for more height than one row did.
            Assert.True(offence.HeightRequest > oneRow);
        }

        [Theory]
        [InlineData("AttributesPanel", "GearDexP", "6", "TotalDex", "21")]
        [InlineData("LifeTotalsPanel", "GearLife", "50", "TotalLifeLabel", "139")]
        [InlineData("ManaTotalsPanel", "GearFlatManaRegen", "2.5", "TotalManaRegenLabel", "3.7")]
        [InlineData("ESTotalsPanel", "ShieldES", "100", "TotalESLabel", "106")]
        [InlineData("ESTotalsPanel", "GearES", "100", "MaxESLeechLabel", "10 [2]")]
        public void GearEntriesRecomputeTheirPanelsTotals(string panel, string entry, string text, string label, string expected)
        {
            AppHost.Launch();
            In<Entry>(panel, entry).Text = text;
            Assert.Equal(expected, Label(panel, label));
        }

        [Fact]
        public void TickingAttackAddsAccuracyAndAttackSpeedToThePseudoTotals()
        {
            LaunchAs(1).ActivateNode(16002, true);
            // Without Attack ticked, node 16002 adds only crit chance (20) to the pseudo totals.
            Assert.Equal((0.0, 0.0, 20.0), (Pseudo("Accuracy increased %"), Pseudo("Attack Speed increased %"), Pseudo("Crit Chance increased %")));
            TapSetting("Attack");
            Assert.True(In<RectCheckbox>("PseudoSettingsPanel", "Attack").Checked);
            // Ticking Attack adds Accuracy 10 and Attack Speed 6. Unticking removes the accuracy
            // again.
            Assert.Equal((10.0, 6.0), (Pseudo("Accuracy increased %"), Pseudo("Attack Speed increased %")));
            TapSetting("Attack");
            Assert.Equal(0, Pseudo("Accuracy increased %"));
        }

        [Theory]
        [InlineData(1, 16002, 2104, "Accuracy increased %,Crit Chance increased %", "10,20", "0,0")]
        [InlineData(4, 16001, 2404, "Evasion increased %,Armour increased %", "16,0", "0,10")]
        public void KeystonesChangeThePseudoTotals(int classIndex, int node, int keystone, string pseudos, string before, string after)
        {
            var tree = LaunchAs(classIndex);
            string Read() => string.Join(",", pseudos.Split(',').Select(Pseudo));
            TapSetting("Attack");
            tree.ActivateNode(node, true);
            Assert.Equal(before, Read());
            tree.ActivateNode(keystone, true);
            Assert.Equal(after, Read());
        }

        [Theory]
        [InlineData(0, 2007, "LifeTotalsPanel", "TotalLifeLabel", "1")]
        [InlineData(1, 2106, "ManaTotalsPanel", "TotalManaLabel", "0")]
        [InlineData(3, 2307, "ESTotalsPanel", "TotalESLabel", "0")]
        public void KeystonesChangeTheLifeAndManaTotals(int classIndex, int keystone, string panel, string label, string expected)
        {
            var tree = LaunchAs(classIndex);
            // Gear ES is set so the ES row has a total to change. The NotEqual check proves that
            // each keystone moves its label.
            In<Entry>("ESTotalsPanel", "GearES").Text = "100";
            Assert.NotEqual(expected, Label(panel, label));
            tree.ActivateNode(keystone, true);
            Assert.Equal(expected, Label(panel, label));
        }

        [Theory]
        [InlineData("+10 to maximum Life", false, "+ to maximum Life", 10)]
        [InlineData("+10 to maximum Life", true, "+^X^ to maximum Life", 10)]
        [InlineData("Maximum Life becomes 1", false, "Maximum Life becomes 1", 0)]
        [InlineData("Your hits can't be Evaded", false, "Your hits can't be Evaded", 0)]
        public void ParseAttributeSplitsTheNumberFromTheStat(string line, bool placeholder, string stat, double number)
        {
            Assert.Equal(System.Tuple.Create(stat, number), SkillTree.ParseAttribute(line, placeholder));
        }

        [Theory]
        [InlineData("+10 to Strength and Intelligence", "+ to Strength=20|+ to Intelligence=20")]
        [InlineData("8% increased maximum Life and Energy Shield", "% increased maximum Life=16|% increased maximum Energy Shield=16")]
        [InlineData("12% increased Fire, Cold and Lightning Damage", "% increased Fire Damage=24|% increased Cold Damage=24|% increased Lightning Damage=24")]
        [InlineData("10% increased Physical Damage with Axes or Swords", "% increased Physical Damage with Axes=20|% increased Physical Damage with Swords=20")]
        [InlineData("5% increased Damage with Axes, Maces or Swords", "% increased Damage with Axes=10|% increased Damage with Maces=10|% increased Damage with Swords=10")]
        [InlineData("10% increased Evasion Rating and Armour", "% increased Evasion Rating and Armour=20")]
        public void AddStatToTotalsCountsALineTowardEachOfItsParts(string line, string expected)
        {
            var totals = new Dictionary<string, double>();
            // AddStatToTotals is private, so it is called by reflection on a fresh SkillTree.
            var add = typeof(SkillTree).GetMethod("AddStatToTotals", BindingFlags.NonPublic | BindingFlags.Instance);
            var parsed = SkillTree.ParseAttribute(line);
            // Adding twice doubles each part, so 10 reads as 20 and 12 as 24.
            for (int i = 0; i < 2; i++)
                add.Invoke(new SkillTree(), new object[] { totals, parsed.Item1, parsed.Item2 });
            Assert.Equal(expected, string.Join("|", totals.Select(p => p.Key + "=" + p.Value)));
        }

        [Theory]
        [InlineData("% increased Damage with Axes", Cat.Damage, D.Physical, W.Axe, A.Attack, null, true)]
        [InlineData("% increased Damage with Axes", Cat.Damage, D.Physical, W.Any, A.Attack, null, false)]
        [InlineData("% increased Damage with Axes", Cat.Damage, D.Physical, W.Axe, null, null, false)]
        [InlineData("% increased Melee Physical Damage", Cat.Damage, D.Bleeding, W.Any, A.Melee, null, false)]
        [InlineData("% increased Fire Damage", Cat.Damage, D.Burning, W.Any, null, null, true)]
        [InlineData("% increased Spell Damage", Cat.Damage, D.Cold, W.Any, A.Attack, null, false)]
        [InlineData("% increased Attack Speed while Dual Wielding", Cat.AttackSpeed, null, W.Any, null, C.DualWielding, true)]
        [InlineData("% increased Attack Speed while Dual Wielding", Cat.AttackSpeed, null, W.Any, null, null, false)]
        public void AttributeFlagsMatchTheSettings(string stat, PseudoCategory category, DamageType? dt, WeaponType weapon, AttackType? attack, WeaponComposition? composition, bool expected)
        {
            // WeaponType is combined with W.Any, so the Any flag is always set.
            var settings = new PseudoSettings { WeaponType = weapon | W.Any, attackType = attack, weaponComposition = composition };
            Assert.Equal(expected, new AttributeFlags(stat).Match(settings, category, dt));
        }
    }
}
