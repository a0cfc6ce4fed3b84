/*
 * Works out, for the main skill, the cost per use, uses per second, and how long the mana (or life
 * with Blood Magic) left after reservation lasts. When gems changed, gem bonuses go into two
 * special tree nodes and totals are rebuilt. The cost and speed modifiers are then read from
 * StatsTotal, and regen and leech from the tree's pool figures. Results go to CostPerCast, APS and
 * SustainTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace POEMate
{
    public partial class Sustain
    {
        public void CalculateSustain(bool gemsChanged)
        {
            SkillTree tree = App.skilltree;
            // Only the page the tree names as MainSkillSustain calculates, and only after the tree
            // has loaded.
            if (!IsInitialized || tree == null || tree.MainSkillSustain != this || !tree.IsLoaded)
                return;
            // Gems named "None" and gems outside levels 1-30 are left out.
            List<Gem> supports = SupportGems.Where(p => p.Name != "None" && p.Level > 0 && p.Level < 31).Cast<Gem>().ToList();
            if (gemsChanged)
            {
                List<Gem> gems = supports.ToList();
                if (MainGem.Name != "None" && MainGem.Level > 0 && MainGem.Level < 31)
                    gems.Insert(0, MainGem);
                // Bonuses go onto two special nodes that are forced active, so BuildStatsTotals
                // counts them; the main gem comes first.
                tree.SkillNodes[(int)SpecialNodes.GemsQuality].Attributes = gems.SelectMany(p => p.QualityBonuses).ToArray();
                tree.SkillNodes[(int)SpecialNodes.GemsBonuses].Attributes = gems.SelectMany(p => p.LevelBonuses).ToArray();
                tree.SkillNodes[(int)SpecialNodes.GemsQuality].IsActive = tree.SkillNodes[(int)SpecialNodes.GemsBonuses].IsActive = true;
                tree.BuildStatsTotals();
            }
            SafeDictionary<string, double> stats = tree.StatsTotal;

            // For example, Mana 10 with supports of 130 and 150 gives 10 × 1.3 × 1.5 = 19.5. With
            // 20% reduced cost that is 15.6, which floors to 15, after flat reductions and never
            // below 0.
            double cost = supports.Aggregate((double)MainGem.Mana, (c, p) => c * p.Mana / 100);
            cost = cost * (1 + (GearIncCost - GearRedCost - stats["% reduced Mana Cost of Skills"]) / 100) - GearFlatCostReduce;
            CostPerCast = Math.Max(0, Math.Floor(cost));

            string kind = IsAttack ? "Attack" : "Cast";
            // A cast time of 0 gives speed 0. For example, a 0.75 s cast gives 1.333 per second,
            // and 20% increased makes it 1.6 APS.
            double speed = IsAttack ? WeaponBaseAttackSpeed : (MainGem.CastSpeed > 0 ? 1 / MainGem.CastSpeed : 0);
            double inc = stats["% increased " + kind + " Speed"] + stats["% increased Attack and Cast Speed"] - stats["% reduced " + kind + " Speed"] + GearIncSpeed - GearRedSpeed;
            double more = (1 + (stats["% more " + kind + " Speed"] + GearMoreSpeed) / 100) * (1 - (stats["% less " + kind + " Speed"] + GearLessSpeed) / 100);
            APS = Math.Round(Math.Max(0, speed * (1 + inc / 100) * more), 2);

            LifeManaES pools = tree.LifeManaESStats;
            bool bm = GearBM || supports.Any(p => p.Name == "Blood Magic") || tree.IsActive("Blood Magic") || tree.IsActive("Sanguimancy");
            double left = bm ? tree.Auras.LifeAfterReservation : tree.Auras.ManaAfterReservation;
            double regen = (bm ? pools.TotalLifeRegen : pools.TotalManaRegen) * (1 - RegenReduce / 100);
            // Leech is per-instance leech times the target count, capped at the pool's maximum
            // leech.
            double leech = Math.Min((bm ? pools.MaxLifeLeechPerInstance : pools.MaxManaLeechPerInstance) * NumberOfLeechTargets, bm ? pools.MaxLifeLeech : pools.MaxManaLeech);
            double drain = CostPerCast * APS - regen - leech;
            // For example, 500 left, 15 × 1.6 = 24 spent per second, regen 10 and leech 4 give 10
            // per second, so "50.0 sec". Invariant culture keeps the decimal point.
            SustainTime = drain <= 0 ? "Infinite" : string.Format(CultureInfo.InvariantCulture, "{0:0.0} sec", Math.Max(0, left) / drain);
        }
    }
}
