using System.Linq;
using POEMate;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    /// <summary>
    /// Class fixture: the app is launched once before any test in this class runs.
    /// </summary>
    public class AuraLaunch { public AuraLaunch() { AppHost.Launch(); } }

    public class AuraTests : IClassFixture<AuraLaunch>
    {
        /// <summary>
        /// Assumes the view has a TapGestureRecognizer; First() throws if it has none.
        /// </summary>
        static void Tap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v);
        /// <summary>
        /// Read through App.skilltree on each use, so after a relaunch this returns the current
        /// tree's stats, not an earlier one.
        /// </summary>
        static LifeManaES Stats => App.skilltree.LifeManaESStats;

        [Fact]
        public void SelectingAurasInTheSubPanelLowersManaAfterReservation()
        {
            // Relaunched so the aura state set by other tests in this class on the shared
            // App.skilltree.Auras does not leak in.
            AppHost.Launch();
            var panel = App.UI.AurasPanelControl;
            Tap(panel.FindByName<Label>("SubPanelToggle"));
            Assert.True(App.UI.AurasSelectSubPanelControl.IsVisible);
            // A row is any Grid bound to an Aura. The count check below requires exactly one row
            // per aura.
            var rows = App.UI.AurasSelectSubPanelControl.Descendants().OfType<Grid>().Where(g => g.BindingContext is Aura).ToList();
            Assert.Equal(App.skilltree.Auras.Auras.Count, rows.Count);
            View Row(string n) => rows.First(r => ((Aura)r.BindingContext).Name == n);
            // The value sits in the last logical child of the caption label's parent.
            var label = (Label)panel.Descendants().OfType<Label>().First(l => l.Text == "Mana after reservation").Parent.LogicalChildren.Last();
            // Baseline taken before any aura is tapped. Both asserts below compare against it.
            double mana = Stats.MaxMana, regen = Stats.TotalManaRegen;

            Tap(Row("Hatred"));
            Tap(Row("Clarity"));
            // Sorted so the check does not depend on activation order. StyleId carries the aura
            // name.
            Assert.Equal(new[] { "Clarity", "Hatred" }, panel.FindByName<StackLayout>("ActiveAuras").Children.Select(c => c.StyleId).OrderBy(s => s));
            // Hatred takes half the mana, and Clarity takes a flat 279 from the rest. With 1000
            // mana: 500 - 279 = 221. The cast truncates toward zero.
            Assert.Equal(((int)(mana * 0.5 - 279)).ToString(), label.Text);
            // Clarity adds 33 regen, compared to 6 decimal places.
            Assert.Equal(regen + 33, Stats.TotalManaRegen, 6);

            // A second tap on a row deactivates that aura.
            Tap(Row("Clarity"));
            Assert.Equal(((int)(mana * 0.5)).ToString(), label.Text);
            Assert.Single(panel.FindByName<StackLayout>("ActiveAuras").Children);
        }

        /// <summary>
        /// Returns the app's shared reservation object after Reset, not a copy. Every test that
        /// uses it changes global state.
        /// </summary>
        static AuraReservation Fresh()
        {
            var r = App.skilltree.Auras;
            r.Reset();
            return r;
        }

        /// <summary>
        /// Overwrites all support levels and the item index. Omitted arguments become zero, so an
        /// earlier test's supports never survive.
        /// </summary>
        static Aura On(AuraReservation r, string name, int enlighten = 0, int bm = 0, int empower = 0, int gem = 0)
        {
            var a = r.Auras.First(p => p.Name == name);
            a.Active = true;
            a.EnlightenLevel = enlighten; a.BloodMagicLevel = bm; a.EmpowerLevel = empower; a.GemItemIndex = gem;
            return a;
        }

        /// <summary>
        /// Columns: aura, enlighten, blood magic, empower, gem item index, expected reserve, and
        /// whether it is reserved from life. Blood magic and item 1 move the cost to life. Item 3
        /// on Clarity brings it to 0.
        /// </summary>
        [Theory]
        [InlineData("Hatred", 0, 0, 0, 0, 50, false)]
        [InlineData("Hatred", 3, 0, 0, 0, 46, false)]
        [InlineData("Hatred", 0, 0, 2, 0, 62, false)]
        [InlineData("Hatred", 0, 1, 0, 0, 122, true)]
        [InlineData("Hatred", 0, 0, 0, 1, 40, true)]
        [InlineData("Clarity", 3, 0, 0, 0, 256, false)]
        [InlineData("Clarity", 0, 0, 0, 2, 214, false)]
        [InlineData("Clarity", 0, 0, 0, 3, 0, false)]
        public void ReserveFollowsGemSupportsAndItems(string name, int enlighten, int bm, int empower, int gem, double reserve, bool onLife)
        {
            var r = Fresh();
            var a = On(r, name, enlighten, bm, empower, gem);
            Assert.Equal(reserve, a.ReserveModified);
            // Flat reserves subtract the number. Percent reserves keep the rest, e.g. max 1000 at
            // 50 leaves 500.
            int Left(double max) => (int)(a.FlatReserve > 0 ? max - reserve : max * (1 - reserve / 100));
            // Only the pool that pays changes. The other stays at its full, truncated maximum.
            Assert.Equal(onLife ? Left(Stats.MaxLife) : (int)Stats.MaxLife, r.LifeAfterReservation);
            Assert.Equal(onLife ? (int)Stats.MaxMana : Left(Stats.MaxMana), r.ManaAfterReservation);
        }

        [Fact]
        public void EssenceWormAndGlobalReductionChangeEveryReserve()
        {
            var r = Fresh();
            var clarity = On(r, "Clarity");
            On(r, "Hatred", gem: 3);
            // With Hatred on item 3, Clarity's flat reserve is 465. The 20% global reduction then
            // gives 349 and also applies to Anger, which is not active.
            Assert.Equal(465, clarity.ReserveModified);
            r.GlobalReserveReduce = 20;
            Assert.Equal(349, clarity.ReserveModified);
            Assert.Equal(63, r.Auras.First(p => p.Name == "Anger").ReserveModified);
        }

        [Theory]
        [InlineData("Hatred", 0)]
        [InlineData("Dread Banner", 10)]
        [InlineData("Arctic Armour", 25)]
        public void MortalConvictionFreesNonBannerAuras(string name, double reserve)
        {
            var r = Fresh();
            // Node 2504 is switched on only for this test. The finally block turns it off so the
            // shared tree stays as the other tests expect.
            App.skilltree.SkillNodes[2504].IsActive = true;
            try
            {
                Assert.Equal(reserve, On(r, name).ReserveModified);
            }
            finally
            {
                App.skilltree.SkillNodes[2504].IsActive = false;
            }
        }

        [Fact]
        public void MidnightBargainTakesLifeAndBlasphemyCountsCurses()
        {
            var r = Fresh();
            On(r, "Midnight Bargain");
            // Blasphemy's reserve depends on NumberOfCurses. It is set after On, which does not
            // touch it.
            On(r, "Blasphemy").NumberOfCurses = 2;
            // Life keeps 70%. Mana keeps 30% once both auras are counted.
            Assert.Equal((int)(Stats.MaxLife * 0.7), r.LifeAfterReservation);
            Assert.Equal((int)(Stats.MaxMana * (1 - 0.7)), r.ManaAfterReservation);
        }

        /// <summary>
        /// Stat is an aura name, optionally followed by "_" and a sub-value name. Only the part
        /// before the underscore picks the aura.
        /// </summary>
        [Theory]
        [InlineData("Clarity", 20, 3, 0, 0, 0, true, 34)]
        [InlineData("Clarity", 30, 0, 0, 0, 0, true, 43)]
        [InlineData("Clarity", 20, 0, 0, 50, 0, true, 49)]
        [InlineData("Clarity", 20, 0, 0, 50, 20, false, 56.1)]
        [InlineData("Clarity", 20, 0, 2, 0, 0, true, 0)]
        [InlineData("Purity of Fire_Max", 20, 0, 0, 0, 0, true, 4)]
        public void AuraValueScalesWithLevelAndEffect(string stat, int level, int empower, int gem, double global, double castEffect, bool round, double expected)
        {
            var r = Fresh();
            var a = On(r, stat.Split('_')[0], empower: empower, gem: gem);
            a.Level = level;
            r.GlobalAuraEffectIncrease = global;
            // This stat lives on the shared tree. It and Level are put back below so later tests
            // see defaults.
            App.skilltree.StatsTotal["% increased effect of Non-Curse Auras you Cast"] = castEffect;
            Assert.Equal(expected, r.AuraValue(stat, round), 6);
            App.skilltree.StatsTotal["% increased effect of Non-Curse Auras you Cast"] = 0;
            a.Level = 20;
        }

        [Theory]
        [InlineData(0, false, false, false, 0)]
        [InlineData(1, true, false, false, 25)]
        [InlineData(2, false, true, false, 30)]
        [InlineData(3, false, false, true, 0)]
        public void GemItemIndexPicksOneItem(int index, bool prism, bool victario, bool worm, double local)
        {
            // Starts on item 3 so each row also proves that picking another index clears the
            // previous item's flags.
            var a = new Aura { Name = "Hatred", GemItemIndex = 3 };
            a.GemItemIndex = index;
            Assert.Equal((prism, victario, worm, local), (a.PrismGuardian, a.VictarioInfluence, a.EssenceWorm, a.LocalReserveReduce));
        }

        [Fact]
        public void AMultiStateSwitchShowsEveryItemOverItsRows()
        {
            // Four items over three rows. Every item must still get its own label.
            var sw = new MultiStateSwitch { Rows = 3, Items = new System.Collections.Generic.List<string> { "a", "b", "c", "d" } };
            var shown = ((Grid)sw.Content).Children.OfType<Label>().ToList();
            Assert.Equal(new[] { "a", "b", "c", "d" }, shown.Select(l => l.Text));
            Tap(shown[3]);
            Assert.Equal(4, sw.SelectedIndex); // index 0 is no item
        }

        [Fact]
        public void DeactivatingClearsSupportsAndItem()
        {
            // All supports and an item are set before deactivation, so each one has to be cleared.
            var a = new Aura { Name = "Hatred", Active = true, EmpowerLevel = 3, EnlightenLevel = 2, BloodMagicLevel = 1, GemItemIndex = 1 };
            Assert.True(a.PrismGuardian);
            a.Active = false;
            Assert.Equal((0, 0, 0, 0, false), (a.EmpowerLevel, a.EnlightenLevel, a.BloodMagicLevel, a.GemItemIndex, a.PrismGuardian));
        }
    }
}
