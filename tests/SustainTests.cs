/*
 * The tests check the sustain calculator held in SkillTree.SustainLocator and the SustainPanel
 * that displays it. Gems are set either by tapping a panel slot and picking from the
 * SelectGemSubpanel list, or directly through Set. Gear, regen and link fields are then assigned
 * on the locator, and results are read from its properties or from the panel's labels. Cases cover
 * cost per cast, casts or attacks per second, and sustain time. They also cover gem level and
 * quality bonuses, how the link count sizes the support slots and feeds support bonuses into the
 * skill tree totals, and a save-and-reload through LastState.json.
 */
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace POEMate.Tests
{
    public class SustainTests
    {
        /// <summary>
        /// Looked up on every access, so after a relaunch it returns whatever AppHost.View finds
        /// then.
        /// </summary>
        static SustainPanel Panel => AppHost.View<SustainPanel>("sustainpanel");
        static Sustain S => SkillTree.SustainLocator;
        static string Text(string name) => Panel.FindByName<Label>(name).Text;
        /// <summary>
        /// Raises the first tap recognizer's tap; First throws if the view has none.
        /// </summary>
        static void Tap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v);

        /// <summary>
        /// Slot "99" holds the main skill and slots "0", "1"… hold supports; the search text
        /// filters the list before the named gem's cell is looked for.
        /// </summary>
        static void Pick(string slot, string gem, string search = "")
        {
            Tap(Panel.Descendants().OfType<StackLayout>().First(v => v.ClassId == slot));
            var sub = AppHost.View<SelectGemSubpanel>("SustainGemsSubPanel");
            var list = sub.FindByName<ListView>("MainList");
            Assert.True(sub.IsVisible);
            sub.FindByName<Entry>("SearchEntry").Text = search;
            // The cell's View is the Grid carrying the tap recognizer; tapping it picks the gem
            // and hides the subpanel.
            var grid = (Grid)list.Cells.Cast<ViewCell>().First(c => ((Gem)c.BindingContext).Name == gem).View;
            Tap(grid);
            Assert.False(sub.IsVisible);
        }

        static void Set(string main, int level = 20, params string[] supports)
        {
            // Skips the UI; "None" gives an empty SkillGem, and supports take the main gem's level
            // with quality 20, as the reload test's expected quality 20 shows.
            S.SetMainSkillGem(main == "None" ? new SkillGem() : new SkillGem(POEGem.Gems[main], level, 20));
            for (int i = 0; i < supports.Length; i++)
                S.SupportGems[i] = new SupportGem(POEGem.Gems[supports[i]], level, 20);
        }

        [Fact]
        public void PickingASpellAndASupportShowsCostSpeedAndSustain()
        {
            AppHost.Launch();
            Tap(Panel.Descendants().OfType<StackLayout>().First(v => v.ClassId == "99"));
            var sub = AppHost.View<SelectGemSubpanel>("SustainGemsSubPanel");
            sub.FindByName<Entry>("SearchEntry").Text = "fi";
            // "fi" matches six gems; "fire" then narrows the list enough to find Fireball.
            Assert.Equal(6, sub.FindByName<ListView>("MainList").Cells.Count());
            Pick("99", "Fireball", "fire");
            Assert.Equal(new[] { "27", "Casts/sec", "1.33", "2.1 sec" }, new[] { Text("CostPerCast"), Text("APSLabel"), Text("APS"), Text("SustainTime") });
            Pick("0", "Spell Echo");
            // Adding Spell Echo raises cost from 27 to 40 and speed from 1.33 to 2.49, so sustain
            // time falls from 2.1 to 0.7 sec.
            Assert.Equal(new[] { "40", "2.49", "0.7 sec" }, new[] { Text("CostPerCast"), Text("APS"), Text("SustainTime") });
        }

        [Theory]
        [InlineData("Fireball", 20, 0, 0, 0, 48, "Spell Echo", "Faster Casting")]
        [InlineData("Fireball", 20, 50, 10, 5, 32)]
        [InlineData("Cleave", 20, 0, 0, 100, 0)]
        [InlineData("None", 20, 0, 0, 0, 0, "Spell Echo")]
        public void CostIsTheSkillsByLevelTimesSupportMultipliersWithGearModifiers(string main, int level, double inc, double red, double flat, double cost, params string[] supports)
        {
            // Case two gives 32 from gear modifiers alone; a flat reduction of 100 takes Cleave to
            // 0; with no main skill the cost stays 0 even with a support.
            AppHost.Launch();
            Set(main, level, supports);
            S.GearIncCost = inc; S.GearRedCost = red; S.GearFlatCostReduce = flat;
            Assert.Equal(cost, S.CostPerCast);
        }

        [Theory]
        [InlineData("Fireball", 0, 50, 20, 100, 50, "None", 1.73, "Casts/sec")]
        [InlineData("Cleave", 1.5, 0, 0, 0, 0, "Faster Attacks", 2.46, "Attacks/sec")]
        [InlineData("None", 1.5, 0, 0, 0, 0, "None", 0, "Casts/sec")]
        public void SpeedComesFromCastTimeOrWeaponWithTreeGearAndGemModifiers(string main, double weapon, double inc, double red, double more, double less, string support, double aps, string label)
        {
            // Fireball ignores weapon speed; Cleave needs a weapon base and switches the label to
            // "Attacks/sec". The first case's 1.73 matches 1.33 × (1 + 0.50 − 0.20) × 2 × 0.5.
            AppHost.Launch();
            Set(main, 20, support == "None" ? new string[0] : new[] { support });
            S.WeaponBaseAttackSpeed = weapon; S.GearIncSpeed = inc; S.GearRedSpeed = red; S.GearMoreSpeed = more; S.GearLessSpeed = less;
            Assert.Equal(aps, S.APS);
            Assert.Equal(label, Text("APSLabel"));
        }

        [Theory]
        [InlineData("Fireball", false, 100, 0, 0, "1.9 sec")]
        [InlineData("Fireball", true, 0, 1, 0, "2.6 sec")]
        [InlineData("Fireball", false, 0, 1, 99, "Infinite")]
        public void SustainTimeIsThePoolLeftOverTheDrainBeyondRegenAndLeech(string main, bool bm, double regenReduce, double targets, double less, string time)
        {
            // The pool time drops from 2.1 to 1.9 sec with regen reduced by 100 and rises to 2.6
            // with BM and one leech target; 99% less speed shows "Infinite" instead of a number.
            AppHost.Launch();
            Set(main);
            S.GearBM = bm; S.RegenReduce = regenReduce; S.NumberOfLeechTargets = targets; S.GearLessSpeed = less;
            Assert.Equal(time, Text("SustainTime"));
        }

        [Theory]
        [InlineData("Spell Echo", 20, 0, 150, "70% more Cast Speed|10% less Damage", "0% increased Cast Speed")]
        [InlineData("Spell Echo", 35, 10, 0, "75% more Cast Speed|10% less Damage", "5% increased Cast Speed")]
        [InlineData("None", 20, 20, 0, "", "")]
        public void GemManaAndBonusesFollowLevelAndQuality(string name, int level, int quality, int mana, string levelBonuses, string qualityBonuses)
        {
            AppHost.Launch();
            // Mana and bonus texts come from level and quality. Spell Echo costs 150 at level 20
            // but 0 at level 35, where it gives 75% more cast speed. Quality 10 gives 5% increased
            // cast speed.
            var gem = new Gem(POEGem.Gems[name]) { Level = level, Quality = quality };
            Assert.Equal(mana, gem.Mana);
            Assert.Equal(levelBonuses, string.Join("|", gem.LevelBonuses));
            Assert.Equal(qualityBonuses, string.Join("|", gem.QualityBonuses));
        }

        [Theory]
        [InlineData(3, 2, 49)]
        [InlineData(12, 11, 49)]
        [InlineData(1, 0, 0)]
        [InlineData(13, 5, 49)]
        [InlineData(0, 5, 49)]
        public void LinksSetTheSupportSlotsAndGemBonusesReachTheTotals(int links, int supports, double castSpeed)
        {
            AppHost.Launch();
            Set("None", 20, "Faster Casting");
            // Slots equal links minus one within range; 0 and 13 both give five.
            S.NumberOfLinks = links;
            Assert.Equal(supports, S.SupportGems.Count);
            // The panel shows one slot per support plus the main slot.
            Assert.Equal(supports + 1, Panel.Descendants().OfType<StackLayout>().Count(v => v.ClassId != null));
            // Faster Casting adds 49 to the tree's cast speed total and marks node -31 only while
            // a support slot remains; at one link both are gone.
            Assert.Equal(castSpeed, App.skilltree.StatsTotal["% increased Cast Speed"]);
            Assert.Equal(castSpeed > 0, App.skilltree.SkillNodes[-31].Attributes.Contains("39% increased Cast Speed"));
        }

        [Theory]
        [InlineData("Faster Casting", "Faster Casting")]
        [InlineData("Gone", "None")]
        public void ABuildSavedAndLoadedKeepsTheGemsAndSettings(string saved, string loaded)
        {
            var activity = AppHost.Launch();
            string home = AppHost.Home;
            Set("Fireball", 18, "Faster Casting");
            S.GearBM = true; S.NumberOfLinks = 4;
            // Pause and Stop write LastState.json, which is then edited so the relaunch with the
            // same home reads the altered support name.
            Android.App.ActivityHost.Pause(activity);
            Android.App.ActivityHost.Stop(activity);
            string file = System.IO.Path.Combine(AppHost.Documents, "LastState.json");
            System.IO.File.WriteAllText(file, System.IO.File.ReadAllText(file).Replace("Faster Casting", saved));
            AppHost.Launch(home);
            // Four links come back as three supports; an unknown gem name "Gone" loads as "None".
            Assert.Equal(new object[] { "Fireball", 18, 20, true, 3, loaded }, new object[] { S.MainGem.Name, S.MainGem.Level, S.MainGem.Quality, S.GearBM, S.SupportGems.Count, S.SupportGems[0].Name });
            Assert.Equal(loaded, ((Label)((StackLayout)Panel.Descendants().OfType<StackLayout>().First(v => v.ClassId == "0")).Children[0]).Text);
        }
    }
}
