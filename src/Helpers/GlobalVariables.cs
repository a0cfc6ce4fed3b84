/*
 * Declares service interfaces for asset text, screen orientation, clipboard, ad banner, in-app
 * purchase and text height, alongside shared enums and two float structs for texture coordinates
 * and colors.
 */
using System;
using Xamarin.Forms;
using System.Drawing;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace POEMate
{
	public interface IAccessAssets
	{
		string ReadAsText(string AssetName);
	}
	public interface IDeviceOrientation
	{
		bool IsLandscapeReversed();
	}
	public enum SpecialNodes
	{
		GemsQuality = - 30,
		GemsBonuses = -31,
		AuraBonuses = -32,
		ArmourFromReservedLifeBonuses = -33
	}
	public interface IClipboard
	{
		void Copy(string text);
		string Paste();
	}
	public interface IAdBanner
	{
		void Show();
		void Hide();
	}
	public interface IInAppPurchase
	{
		void UpdatePrices();
		void Purchase(string Product);
		void Restore(string Product);
		string GetUDID();
	}
	public interface IMeasureTextHeight
	{
		double GetHeight (string Text, double width);
	}
	public enum JewelRadius
	{
		None = 0,
		Small = 960,
		Medium = 1440,
		Large = 1800
	}
	/// <summary>
	/// Only None and Small share values with JewelRadius, so casting 1440 to this enum yields an
	/// unnamed value rather than Medium.
	/// </summary>
	public enum JewelRadius2
	{
		None = 0,
		Small = 960,
		Medium = 1320,
		Large = 1680,
		Huge = 2040,
		Massive = 2400
	}
	public enum PseudoCategory
	{
		Damage,
		CritChance,
		CritMultiplier,
		Accuracy,
		AttackSpeed,
		CastSpeed,
		Block,
		Other
	}
	/// <summary>
	/// Each member is a distinct bit, so values combine with | and are tested with HasFlag; for
	/// example, Attack | Melee is 5.
	/// </summary>
	[Flags]
	public enum AttackType
	{
		Attack = 1 << 0,
		Spell = 1 << 1,
		Melee = 1 << 2,
		AOE = 1 << 3,
		Proj = 1 << 4,
		Minion = 1 << 5,
		Trap = 1 << 6,
		Mine = 1 << 7,
		Totem = 1 << 8,
		Brand = 1 << 9
	}
	[Flags]
	public enum WeaponType
	{
		/// <summary>
		/// Any is bit 0 with value 1, not zero, so HasFlag(Any) is true only when that bit is set.
		/// </summary>
		Any = 1 << 0,
		Wand = 1 << 1,
		Staff = 1 << 2,
		Dagger = 1 << 3,
		Claw = 1 << 4,
		Sword = 1 << 5,
		Axe = 1 << 6,
		Mace = 1 << 7,
		Bow = 1 << 8
	}
	[Flags]
	public enum WeaponComposition
	{
		OneHanded = 1 << 0,
		TwoHanded = 1 << 1,
		DualWielding = 1 << 2,
		Shield = 1 << 3
	}
	[Flags]
	public enum DamageType
	{
		Physical = 1 << 0,
		Cold = 1 << 1,
		Fire = 1 << 2,
		Lightning = 1 << 3,
		Chaos = 1 << 4,
		Poison = 1 << 5,
		Bleeding = 1 << 6,
		Burning = 1 << 7
	}
	/// <summary>
	/// Default sequential layout packs S then T as two adjacent floats, eight bytes per coordinate.
	/// </summary>
	struct TextureCoord
	{
		public float S;
		public float T;
	}
	struct GLColor
	{
		public float red;
		public float green;
		public float blue;
		public float alpha;
	}
}
