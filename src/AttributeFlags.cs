/*
 * Parses one stat line, via a lowercased copy, into a pseudo category plus damage, attack,
 * weapon-composition and weapon-type flags; Match then tests those parsed fields against a
 * PseudoSettings without changing them. A null attackType or weaponComposition imposes no
 * restriction on that axis.
 */
using System;

namespace POEMate
{
	public class AttributeFlags
	{
		/// <summary>
		/// Kept in its original casing because PseudoSummary uses it to look values back up in the
		/// stats dictionary.
		/// </summary>
		public string Text;
		public WeaponType WeaponType = WeaponType.Any;
		public WeaponComposition? weaponComposition;
		public AttackType? attackType;
		public DamageType? damageType;
		public PseudoCategory PseudoCategory;

		public bool ISDOT;

		public AttributeFlags(string text)
		{
			string ltext = text.ToLower();

			Text = text;

			// A stat qualifies only if it mentions increased, additional or one of the
			// crit-multiplier or block phrases, and none of the conditional words such as per, if,
			// second, against, allies or reduction. For example "15% increased Fire Damage"
			// qualifies, while "1% increased Damage per 10 Strength" skips this block and ends as
			// Other.
			if ((ltext.Contains("to global critical strike multiplier") || ltext.Contains("to critical strike multiplier") || ltext.Contains("to melee critical strike multiplier") || ltext.Contains("to bow critical strike multiplier") || ltext.Contains("additional chance to block") || ltext.Contains("increased") || ltext.Contains("additional")) && !(ltext.Contains(" per ") || ltext.Contains(" if ") || ltext.Contains("second") || ltext.Contains("against") || ltext.Contains("allies") || ltext.Contains("reduction")))
			{
				PseudoCategory = PseudoCategory.Other;

				if (ltext.Contains("damage"))
				{
					PseudoCategory = PseudoCategory.Damage;
				}
				else if (ltext.Contains("critical strike chance"))
				{
					PseudoCategory = PseudoCategory.CritChance;
				}
				else if (ltext.Contains("critical strike multiplier"))
				{
					PseudoCategory = PseudoCategory.CritMultiplier;
				}
				else if (ltext.Contains("accuracy"))
				{
					PseudoCategory = PseudoCategory.Accuracy;
				}
				else if (ltext.Contains("attack speed"))
				{
					PseudoCategory = PseudoCategory.AttackSpeed;
				}
				else if (ltext.Contains("cast speed"))
				{
					PseudoCategory = PseudoCategory.CastSpeed;
				}
				else if (ltext.Contains("block chance") || ltext.Contains("chance to block"))
				{
					PseudoCategory = PseudoCategory.Block;
				}
				else if (PseudoCategory == PseudoCategory.Other)
				{
					// Qualifying text with none of the recognised keywords stays Other with all
					// flags unset.
					return;
				}

				if (PseudoCategory == PseudoCategory.Damage)
				{
					// Damage
					if (ltext.Contains("fire"))
					{
						damageType = DamageType.Fire | DamageType.Burning;
					}
					else if (ltext.Contains("cold"))
					{
						damageType = DamageType.Cold;
					}
					else if (ltext.Contains("lightning"))
					{
						damageType = DamageType.Lightning;
					}
					else if (ltext.Contains("physical"))
					{
						damageType = DamageType.Physical | DamageType.Bleeding;
					}
					else if (ltext.Contains("chaos"))
					{
						damageType = DamageType.Chaos | DamageType.Poison;
					}
					else if (ltext.Contains("poison"))
					{
						damageType = DamageType.Poison;
					}
					else if (ltext.Contains("bleeding"))
					{
						damageType = DamageType.Bleeding;
					}
					else if (ltext.Contains("burning"))
					{
						damageType = DamageType.Burning;
					}
					else if (ltext.Contains("ailment"))
					{
						damageType = DamageType.Poison | DamageType.Bleeding | DamageType.Burning;
					}
					else if (ltext.Contains("damage over time"))
					{
						damageType = DamageType.Poison | DamageType.Bleeding | DamageType.Burning;
					}
					else if (ltext.Contains("elemental"))
					{
						damageType = DamageType.Cold | DamageType.Fire | DamageType.Lightning | DamageType.Burning;
					}
					else
					{
						damageType = DamageType.Physical | DamageType.Cold | DamageType.Fire | DamageType.Lightning | DamageType.Chaos | DamageType.Poison | DamageType.Bleeding | DamageType.Burning;
					}
				}

				if (ltext.Contains("spell"))
				{
					attackType = AttackType.Spell;
				}
				else if (ltext.Contains("melee"))
				{
					attackType = AttackType.Melee;
				}
				else if (ltext.Contains("area"))
				{
					attackType = AttackType.AOE;
				}
				else if (ltext.Contains("projectile"))
				{
					attackType = AttackType.Proj;
				}
				else if (ltext.Contains("attack") && !ltext.Contains("speed") || ltext.Contains("with") && !ltext.Contains("with shield") && !ltext.Contains("with poison") || ltext.Contains("weapon"))
				{
					attackType = AttackType.Attack;
				}

				// These independent checks run after the chain above, so the last match wins: a
				// line with both minion and totem ends as Totem.
				if (ltext.Contains("minion"))
				{
					attackType = AttackType.Minion;
				}

				if (ltext.Contains("trap"))
				{
					attackType = AttackType.Trap;
				}

				if (ltext.Contains("mine"))
				{
					attackType = AttackType.Mine;
				}

				if (ltext.Contains("brand"))
				{
					attackType = AttackType.Brand;
				}

				if (ltext.Contains("totem"))
				{
					attackType = AttackType.Totem;
				}

				if (ltext.Contains("dual wielding"))
				{
					weaponComposition = WeaponComposition.DualWielding;
				}
				else if (ltext.Contains("one handed"))
				{
					weaponComposition = WeaponComposition.OneHanded;
				}
				else if (ltext.Contains("two handed"))
				{
					weaponComposition = WeaponComposition.TwoHanded;
				}
				else if (ltext.Contains("with shield") || ltext.Contains("holding a shield"))
				{
					weaponComposition = WeaponComposition.Shield;
				}

				// All keyword tests are plain substring checks, so any word containing a token
				// such as axe or bow also triggers it.
				if (ltext.Contains("wand"))
				{
					WeaponType = WeaponType.Wand;
				}
				else if (ltext.Contains("staff") || ltext.Contains("stave"))
				{
					WeaponType = WeaponType.Staff;
				}
				else if (ltext.Contains("dagger"))
				{
					WeaponType = WeaponType.Dagger;
				}
				else if (ltext.Contains("claw"))
				{
					WeaponType = WeaponType.Claw;
				}
				else if (ltext.Contains("sword"))
				{
					WeaponType = WeaponType.Sword;
				}
				else if (ltext.Contains("axe"))
				{
					WeaponType = WeaponType.Axe;
				}
				else if (ltext.Contains("mace"))
				{
					WeaponType = WeaponType.Mace;
				}
				else if (ltext.Contains("bow"))
				{
					WeaponType = WeaponType.Bow;
				}
				else
				{
					WeaponType = WeaponType.Any;
				}

				// For "15% increased Fire Damage" no attack word appears, so attackType stays null
				// and the stat is marked DOT even though fire is not an ailment.
				if (ltext.Contains("ailment") || ltext.Contains("bleeding") || ltext.Contains("poison") || ltext.Contains("burning") || ltext.Contains("damage over time") || attackType == null)
				{
					ISDOT = true;
				}

				return;
			}

			PseudoCategory = PseudoCategory.Other;
		}

		public bool Match(PseudoSettings Settings, PseudoCategory Category = PseudoCategory.Other, DamageType? DT = null)
		{
			// The request counts as DOT only when DT is exactly one of the three single ailment
			// flags; a combined value does not.
			var ISDOT = DT.HasValue && (DT == DamageType.Burning || DT == DamageType.Bleeding || DT == DamageType.Poison);

			// Only stats with an attack type are filtered by DOT-ness, so untyped stats can match
			// both direct and ailment queries.
			if (attackType != null && ISDOT != this.ISDOT)
			{
				return false;
			}

			// Settings.WeaponType must contain every bit of this stat's WeaponType; a stat's
			// composition or attack type must be present in the settings, while a null one matches
			// anything.
			if (Category == PseudoCategory && (DT == null || damageType.Value.HasFlag(DT)) && Settings.WeaponType.HasFlag(WeaponType) && (weaponComposition == null || Settings.weaponComposition != null && Settings.weaponComposition.Value.HasFlag(weaponComposition)) && (attackType == null || Settings.attackType != null && Settings.attackType.Value.HasFlag(attackType)))
			{
				return true;
			}

			return false;
		}
	}
}
