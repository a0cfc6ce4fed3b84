/*
 * Holds the build choices that AttributeFlags.Match compares against; the copy constructor
 * duplicates all three fields.
 */
namespace POEMate
{
	public class PseudoSettings
	{
		public WeaponType WeaponType = WeaponType.Any;
		public WeaponComposition? weaponComposition;
		public AttackType? attackType;

		public PseudoSettings()
		{

		}

		public PseudoSettings(PseudoSettings donor)
		{
			WeaponType = donor.WeaponType;
			weaponComposition = donor.weaponComposition;
			attackType = donor.attackType;
		}
	}
}
