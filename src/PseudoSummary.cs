/*
 * Computes the pseudo totals for a build from a dictionary of summed stat values keyed by stat
 * text. The constructor wraps each key in AttributeFlags, sums the values of keys whose flags
 * match the current PseudoSettings for each category, then adds bonuses read from the skill tree's
 * keystones, attributes and auras. Keys ending in a tilde are copied straight into the result, and
 * PseudoSortOrder supplies a sort key per pseudo name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace POEMate
{
	class PseudoSummary
	{
		public SafeDictionary<string, double> Pseudos;
		public PseudoSettings Settings;
		List<AttributeFlags> Stats;
		SafeDictionary<string, double> StatsTotal;

		public static Dictionary<string, string> PseudoSortOrder = new Dictionary<string, string> { };
		
		/// <summary>
		/// Clears first so repeated calls do not throw on duplicate keys from Add.
		/// </summary>
		public static void InitSortOrder() {
			PseudoSortOrder.Clear();

			PseudoSortOrder.Add("Physical Damage increased %", "0");
			PseudoSortOrder.Add("Lightning Damage increased %", "1");
			PseudoSortOrder.Add("Cold Damage increased %", "2");
			PseudoSortOrder.Add("Fire Damage increased %", "3");
			PseudoSortOrder.Add("Chaos Damage increased %", "4");
			PseudoSortOrder.Add("Accuracy increased %", "5");
			PseudoSortOrder.Add("Attack Speed increased %", "6");
			PseudoSortOrder.Add("Cast Speed increased %", "7");
			PseudoSortOrder.Add("Crit Chance increased %", "8");
			PseudoSortOrder.Add("Crit Multiplier increased %", "9");
			PseudoSortOrder.Add("Armour increased %", "A");
			PseudoSortOrder.Add("Evasion increased %", "B");
			PseudoSortOrder.Add("Max Fire Resistance %", "C");
			PseudoSortOrder.Add("Max Cold Resistance %", "D");
			PseudoSortOrder.Add("Max Lightning Resistance %", "E");
			PseudoSortOrder.Add("Fire Resistance %", "F");
			PseudoSortOrder.Add("Cold Resistance %", "G");
			PseudoSortOrder.Add("Lightning Resistance %", "H");
			PseudoSortOrder.Add("Chaos Resistance %", "I");
		}

		public PseudoSummary(PseudoSettings Settings, SafeDictionary<string, double> StatsTotal)
		{
			Pseudos = new SafeDictionary<string, double>();
			Stats = new List<AttributeFlags>();
			this.StatsTotal = StatsTotal;
			this.Settings = Settings;

			// Keystones are detected by name among active nodes; they gate the crit, accuracy,
			// armour and evasion entries below.
			var resolutetechniquepresent = App.skilltree.SkillNodes.Values.Count(p => p.IsActive && p.Name == "Resolute Technique") > 0;
			var ironreflexespresent = App.skilltree.SkillNodes.Values.Count(p => p.IsActive && p.Name == "Iron Reflexes") > 0;
			var unwaveringpresent = App.skilltree.SkillNodes.Values.Count(p => p.IsActive && p.Name == "Unwavering Stance") > 0;
			var StatStr = App.skilltree.LifeManaESStats.TotalStr;
			var StatInt = App.skilltree.LifeManaESStats.TotalInt;
			var StatDex = App.skilltree.LifeManaESStats.TotalDex;


			// Stats must be filled before any GetPseudoValue call, since that method only sees
			// these parsed entries.
			foreach (string x in StatsTotal.Keys)
			{
				Stats.Add(new AttributeFlags(x));
			}

			Pseudos["Physical Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Physical);

			if (Settings.attackType != null)
			{
				// Strength adds physical damage only for melee, or for projectile attacks when
				// Iron Grip is active; every five strength adds one percent, so 153 strength adds
				// 30.
				if (Settings.attackType.Value.HasFlag(AttackType.Melee) || (Settings.attackType.Value.HasFlag(AttackType.Attack) && Settings.attackType.Value.HasFlag(AttackType.Proj) && App.skilltree.SkillNodes.Values.Count(p => p.IsActive && p.Name=="Iron Grip")>0))
				{
					foreach (var node in App.skilltree.SkillNodes.Values.Where(p => p.IsActive && p.IsAffectedByJewel("Might In All Forms")))
					{
						// Nodes under the Might In All Forms jewel have their Intelligence and
						// Dexterity bonuses counted as strength here.
						StatStr += node.Attributes.Where(p => p.Contains("to Intelligence") || p.Contains("to Dexterity")).Sum(p => SkillTree.ParseAttribute(p).Item2);
					}
					Pseudos["Physical Damage increased %"] += Math.Truncate(StatStr / 5);
				}
			}

			Pseudos["Cold Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Cold);
			Pseudos["Fire Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Fire);
			Pseudos["Lightning Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Lightning);
			Pseudos["Chaos Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Chaos);

			Pseudos["Poison Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Poison);
			Pseudos["Bleeding Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Bleeding);
			Pseudos["Burning Damage increased %"] = GetPseudoValue(PseudoCategory.Damage, DamageType.Burning);

			// With Resolute Technique the crit entries are not written at all.
			if (!resolutetechniquepresent)
			{
				Pseudos["Crit Chance increased %"] = GetPseudoValue(PseudoCategory.CritChance);
			}

			if (!resolutetechniquepresent)
			{
				Pseudos["Crit Multiplier increased %"] = GetPseudoValue(PseudoCategory.CritMultiplier);
			}

			Pseudos["Block increase %"] = GetPseudoValue(PseudoCategory.Block);

			// Accuracy and attack speed only appear when the settings include Attack, with the
			// attack half of Haste added on top.
			if (Settings.attackType != null && Settings.attackType.Value.HasFlag(AttackType.Attack))
			{
				if (!resolutetechniquepresent)
				{
					Pseudos["Accuracy increased %"] = GetPseudoValue(PseudoCategory.Accuracy);
				}
				Pseudos["Attack Speed increased %"] = GetPseudoValue(PseudoCategory.AttackSpeed) + App.skilltree.Auras.AuraValue("Haste_Attack");
			}

			if (Settings.attackType != null && Settings.attackType.Value.HasFlag(AttackType.Spell))
			{
				Pseudos["Cast Speed increased %"] = GetPseudoValue(PseudoCategory.CastSpeed) + App.skilltree.Auras.AuraValue("Haste_Cast");
			}

			// Armour sums the armour and hybrid increases, plus evasion increases under Iron
			// Reflexes, then scales by Determination's aura value as a percentage and rounds.
			Pseudos["Armour increased %"] = Math.Round((StatsTotal["% increased Armour"] + StatsTotal["% increased Evasion Rating and Armour"] + (ironreflexespresent ? StatsTotal["% increased Evasion Rating"] : 0)) * (1 + (App.skilltree.Auras.AuraValue("Determination") / 100)));
			// Keys ending in a tilde are taken as ready-made pseudos: the tilde is stripped and
			// the value overwrites any entry of that name computed above.
			foreach (string stat in StatsTotal.Keys.Where(p=>p[p.Length-1]=='~').ToList())
			{
				string cstat = stat.Replace("~", "");
				if (Pseudos.Keys.Any(p => p == cstat))
				{
					Pseudos[cstat] = StatsTotal[stat];
				}
				else
				{
					Pseudos.Add(cstat, StatsTotal[stat]);
				}
			}

			// Evasion is omitted under Unwavering Stance or Iron Reflexes; otherwise every five
			// dexterity adds one percent.
			if (!unwaveringpresent && !ironreflexespresent)
			{
				Pseudos["Evasion increased %"] = StatsTotal["% increased Evasion Rating"] + StatsTotal["% increased Evasion Rating and Armour"] + Math.Truncate(StatDex / 5);
			}
			// Each elemental resistance adds the all-elemental bonus and the Purity auras that
			// grant it.
			Pseudos["Fire Resistance %"] = StatsTotal["+% to Fire Resistance"] + StatsTotal["+% to all Elemental Resistances"] + App.skilltree.Auras.AuraValue("Purity of Elements") + App.skilltree.Auras.AuraValue("Purity of Fire");
			Pseudos["Cold Resistance %"] = StatsTotal["+% to Cold Resistance"] + StatsTotal["+% to all Elemental Resistances"] + App.skilltree.Auras.AuraValue("Purity of Elements") + App.skilltree.Auras.AuraValue("Purity of Ice");
			Pseudos["Lightning Resistance %"] = StatsTotal["+% to Lightning Resistance"] + StatsTotal["+% to all Elemental Resistances"] + App.skilltree.Auras.AuraValue("Purity of Elements") + App.skilltree.Auras.AuraValue("Purity of Lightning");
			Pseudos["Chaos Resistance %"] = StatsTotal["+% to Chaos Resistance"];

			// Maximum resistances take only their own stat plus the _Max part of the matching
			// Purity aura.
			Pseudos["Max Fire Resistance %"] = StatsTotal["+% to maximum Fire Resistance"] + App.skilltree.Auras.AuraValue("Purity of Fire_Max");
			Pseudos["Max Cold Resistance %"] = StatsTotal["+% to maximum Cold Resistance"] + App.skilltree.Auras.AuraValue("Purity of Ice_Max"); ;
			Pseudos["Max Lightning Resistance %"] = StatsTotal["+% to maximum Lightning Resistance"] + App.skilltree.Auras.AuraValue("Purity of Lightning_Max");
		}

		/// <summary>
		/// Since Stats holds one entry per StatsTotal key, each matching key's value is summed
		/// exactly once; no match yields zero.
		/// </summary>
		double GetPseudoValue(PseudoCategory Category, DamageType? DT = null) {
			var keylist = Stats.Where(p => p.Match(Settings, Category, DT)).Select(p => p.Text).ToList();
			return StatsTotal.Where(q => keylist.Contains(q.Key)).Sum(p => p.Value);
		}
	}
}
