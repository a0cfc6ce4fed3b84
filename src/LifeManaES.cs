/*
 * Computes a character's maximum life, mana and energy shield, plus their regeneration and leech
 * limits, from gear inputs held on this object and stat totals read from an attached SkillTree.
 * Each gear, attribute and aura-level setter that receives a different value calls BuildTotals.
 * BuildTotals first derives strength, dexterity and intelligence, then mana, life and energy
 * shield, applies keystone overrides, and publishes formatted labels that raise PropertyChanged.
 * Nothing is computed until a SkillTree with a non-negative ClassIndex is attached through the
 * constructor. A CalcN of 0 ignores reserved mana and life and then asks App.skilltree.Auras to
 * recalculate reservation, while a positive CalcN reads reserved amounts from App.skilltree's
 * stored stats.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace POEMate
{
  /// <summary>
  /// Only the gear inputs are persisted as JSON; the tree reference, computed results, labels and
  /// aura levels carry JsonIgnore.
  /// </summary>
  public class LifeManaES : System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Stays null for the parameterless and copy constructors, so BuildTotals returns at once on
    /// such instances.
    /// </summary>
    [JsonIgnore]
    private SkillTree skilltree;

    /// <summary>
    /// Starting attributes indexed by skilltree.ClassIndex; each table has seven entries, so
    /// ClassIndex must be 0 to 6 (index 1, for example, gives Str 32, Dex 14, Int 14).
    /// </summary>
    [JsonIgnore]
    public readonly int[] BaseStrArray = { 20, 32, 14, 14, 23, 23, 14 };
    [JsonIgnore]
    public readonly int[] BaseDexArray = { 20, 14, 32, 14, 23, 14, 23 };
    [JsonIgnore]
    public readonly int[] BaseIntArray = { 20, 14, 14, 32, 14, 23, 23 };

    /// <summary>
    /// Set by Init and cleared at the end of a BuildTotals run that gets past its early returns.
    /// </summary>
    [JsonIgnore]
    private bool Initializing = false;

    /// <summary>
    /// Flat gear attributes; the fields ending in P are percentage increases applied to the summed
    /// attribute.
    /// </summary>
    private double gearInt;
    private double gearStr;
    private double gearDex;
    private double gearIntP;
    private double gearStrP;
    private double gearDexP;
    private double totalStr;
    private double totalDex;
    private double totalInt;
    private double treeStr;
    private double treeDex;
    private double treeInt;
    private double baseStr;
    private double baseDex;
    private double baseInt;
    private double gearMana;
    private double gearManaRegen;
    private double gearFlatManaRegen;
    private double gearPercentageManaRegen;
    private double gearManaInc;
    private double gearManaLeechRateInc;
    private double gearES;
    private double shieldES;
    private double gearESInc;
    private double gearESRegenFixed;
    private double gearESRegenPercentage;
    private double gearLifeToESConversion;
    private double gearESAsMaximumMana;
    private double gearLife;
    private double gearLifeInc;
    private double gearLifeLeechRateInc;
    private double gearLifeRegenFixed;
    private double gearLifeRegenPercentage;
    private int vitalityLevel;
    private int clarityLevel;
    private int disciplineLevel;
    private string totalManaLabel;
    private string totalManaRegenLabel;
    private string maxManaLeechLabel;
    private string totalESLabel;
    private string totalESRegenLabel;
    private string maxESLeechLabel;
    private string totalLifeLabel;
    private string totalLifeRegenLabel;
    private string maxLifeLeechLabel;

    /// <summary>
    /// Leaves skilltree null and every value zero; Init uses such an instance as its reset donor.
    /// </summary>
    public LifeManaES()
    {
    }

    /// <summary>
    /// Init runs here while skilltree is still null, so every BuildTotals call it triggers returns
    /// immediately and only the inputs are copied.
    /// </summary>
    public LifeManaES(LifeManaES donor) : base()
    {
      this.Init(donor);
    }

    /// <summary>
    /// Attaching the tree computes nothing yet; totals appear on the first changed setter or on an
    /// explicit Init or BuildTotals call.
    /// </summary>
    public LifeManaES(SkillTree skilltree) : base()
    {
      this.skilltree = skilltree;
    }

    /// <summary>
    /// Copies every gear input and aura level from the donor, or resets them to zero when the donor
    /// is null. Each setter whose value differs triggers its own rebuild, so one Init can
    /// recalculate many times.
    /// </summary>
    public void Init(LifeManaES donor = null)
    {
      Initializing = true;

      // A fresh instance has all-zero fields, which makes Init(null) a full reset.
      if (donor == null)
      {
        donor = new LifeManaES();
      }

      this.GearMana = donor.GearMana;
      this.GearManaRegen = donor.GearManaRegen;
      this.GearFlatManaRegen = donor.GearFlatManaRegen;
      this.GearPercentageManaRegen = donor.GearPercentageManaRegen;
      this.GearManaInc = donor.GearManaInc;
      this.GearInt = donor.GearInt;
      this.GearStr = donor.GearStr;
      this.GearDex = donor.GearDex;
      this.GearIntP = donor.GearIntP;
      this.GearStrP = donor.GearStrP;
      this.GearDexP = donor.GearDexP;
      this.ClarityLevel = donor.ClarityLevel;
      this.VitalityLevel = donor.VitalityLevel;
      this.DisciplineLevel = donor.DisciplineLevel;

      this.GearES = donor.GearES;
      this.ShieldES = donor.ShieldES;
      this.GearESInc = donor.GearESInc;
      this.GearESRegenFixed = donor.GearESRegenFixed;
      this.GearESRegenPercentage = donor.GearESRegenPercentage;
      this.GearLifeToESConversion = donor.GearLifeToESConversion;

      this.GearLife = donor.GearLife;
      this.GearLifeInc = donor.GearLifeInc;
      this.GearLifeRegenFixed = donor.GearLifeRegenFixed;
      this.GearLifeRegenPercentage = donor.GearLifeRegenPercentage;

      this.GearLifeLeechRateInc = donor.GearLifeLeechRateInc;
      this.GearManaLeechRateInc = donor.GearManaLeechRateInc;

      this.GearESAsMaximumMana = donor.GearESAsMaximumMana;

      // Needed because setters skip unchanged values; if the donor matches the current state, no
      // setter fires and totals would otherwise stay stale.
      BuildTotals();
    }

    /// <summary>
    /// Each setter acts only on a real change and rebuilds totals before notifying, so listeners
    /// reading labels see values already updated. GearIntP and the other P values are percent
    /// increases.
    /// </summary>
    public double GearInt { get { return gearInt; } set { if (gearInt != value) { gearInt = value; OnGearIntChanged(); OnPropertyChanged(nameof(GearInt)); } } }
    public double GearStr { get { return gearStr; } set { if (gearStr != value) { gearStr = value; OnGearStrChanged(); OnPropertyChanged(nameof(GearStr)); } } }
    public double GearDex { get { return gearDex; } set { if (gearDex != value) { gearDex = value; OnGearDexChanged(); OnPropertyChanged(nameof(GearDex)); } } }
    public double GearIntP { get { return gearIntP; } set { if (gearIntP != value) { gearIntP = value; OnGearIntPChanged(); OnPropertyChanged(nameof(GearIntP)); } } }
    public double GearStrP { get { return gearStrP; } set { if (gearStrP != value) { gearStrP = value; OnGearStrPChanged(); OnPropertyChanged(nameof(GearStrP)); } } }
    public double GearDexP { get { return gearDexP; } set { if (gearDexP != value) { gearDexP = value; OnGearDexPChanged(); OnPropertyChanged(nameof(GearDexP)); } } }

    /// <summary>
    /// Written by BuildAttributeTotals on every run; assigning them directly triggers no rebuild
    /// and is overwritten on the next run.
    /// </summary>
    public double TotalStr { get { return totalStr; } set { if (totalStr != value) { totalStr = value; OnPropertyChanged(nameof(TotalStr)); } } }
    public double TotalDex { get { return totalDex; } set { if (totalDex != value) { totalDex = value; OnPropertyChanged(nameof(TotalDex)); } } }
    public double TotalInt { get { return totalInt; } set { if (totalInt != value) { totalInt = value; OnPropertyChanged(nameof(TotalInt)); } } }
    public double TreeStr { get { return treeStr; } set { if (treeStr != value) { treeStr = value; OnPropertyChanged(nameof(TreeStr)); } } }
    public double TreeDex { get { return treeDex; } set { if (treeDex != value) { treeDex = value; OnPropertyChanged(nameof(TreeDex)); } } }
    public double TreeInt { get { return treeInt; } set { if (treeInt != value) { treeInt = value; OnPropertyChanged(nameof(TreeInt)); } } }
    public double BaseStr { get { return baseStr; } set { if (baseStr != value) { baseStr = value; OnPropertyChanged(nameof(BaseStr)); } } }
    public double BaseDex { get { return baseDex; } set { if (baseDex != value) { baseDex = value; OnPropertyChanged(nameof(BaseDex)); } } }
    public double BaseInt { get { return baseInt; } set { if (baseInt != value) { baseInt = value; OnPropertyChanged(nameof(BaseInt)); } } }

    /// <summary>
    /// Mana inputs; GearManaRegen and GearManaInc are percentages, and GearFlatManaRegen is a
    /// per-second amount.
    /// </summary>
    public double GearMana { get { return gearMana; } set { if (gearMana != value) { gearMana = value; OnGearManaChanged(); OnPropertyChanged(nameof(GearMana)); } } }
    public double GearManaRegen { get { return gearManaRegen; } set { if (gearManaRegen != value) { gearManaRegen = value; OnGearManaRegenChanged(); OnPropertyChanged(nameof(GearManaRegen)); } } }
    public double GearFlatManaRegen { get { return gearFlatManaRegen; } set { if (gearFlatManaRegen != value) { gearFlatManaRegen = value; OnGearFlatManaRegenChanged(); OnPropertyChanged(nameof(GearFlatManaRegen)); } } }
    public double GearPercentageManaRegen { get { return gearPercentageManaRegen; } set { if (gearPercentageManaRegen != value) { gearPercentageManaRegen = value; OnGearPercentageManaRegenChanged(); OnPropertyChanged(nameof(GearPercentageManaRegen)); } } }
    public double GearManaInc { get { return gearManaInc; } set { if (gearManaInc != value) { gearManaInc = value; OnGearManaIncChanged(); OnPropertyChanged(nameof(GearManaInc)); } } }
    public double GearManaLeechRateInc { get { return gearManaLeechRateInc; } set { if (gearManaLeechRateInc != value) { gearManaLeechRateInc = value; OnGearManaLeechRateIncChanged(); OnPropertyChanged(nameof(GearManaLeechRateInc)); } } }

    /// <summary>
    /// ShieldES is scaled separately from GearES because shield-specific increases also apply to
    /// it.
    /// </summary>
    public double GearES { get { return gearES; } set { if (gearES != value) { gearES = value; OnGearESChanged(); OnPropertyChanged(nameof(GearES)); } } }
    public double ShieldES { get { return shieldES; } set { if (shieldES != value) { shieldES = value; OnShieldESChanged(); OnPropertyChanged(nameof(ShieldES)); } } }
    public double GearESInc { get { return gearESInc; } set { if (gearESInc != value) { gearESInc = value; OnGearESIncChanged(); OnPropertyChanged(nameof(GearESInc)); } } }
    public double GearESRegenFixed { get { return gearESRegenFixed; } set { if (gearESRegenFixed != value) { gearESRegenFixed = value; OnGearESRegenFixedChanged(); OnPropertyChanged(nameof(GearESRegenFixed)); } } }
    public double GearESRegenPercentage { get { return gearESRegenPercentage; } set { if (gearESRegenPercentage != value) { gearESRegenPercentage = value; OnGearESRegenPercentageChanged(); OnPropertyChanged(nameof(GearESRegenPercentage)); } } }
    public double GearLifeToESConversion { get { return gearLifeToESConversion; } set { if (gearLifeToESConversion != value) { gearLifeToESConversion = value; OnGearLifeToESConversionChanged(); OnPropertyChanged(nameof(GearLifeToESConversion)); } } }

    public double GearESAsMaximumMana { get { return gearESAsMaximumMana; } set { if (gearESAsMaximumMana != value) { gearESAsMaximumMana = value; OnGearESAsMaximumManaChanged(); OnPropertyChanged(nameof(GearESAsMaximumMana)); } } }

    public double GearLife { get { return gearLife; } set { if (gearLife != value) { gearLife = value; OnGearLifeChanged(); OnPropertyChanged(nameof(GearLife)); } } }
    public double GearLifeInc { get { return gearLifeInc; } set { if (gearLifeInc != value) { gearLifeInc = value; OnGearLifeIncChanged(); OnPropertyChanged(nameof(GearLifeInc)); } } }
    public double GearLifeLeechRateInc { get { return gearLifeLeechRateInc; } set { if (gearLifeLeechRateInc != value) { gearLifeLeechRateInc = value; OnGearLifeLeechRateIncChanged(); OnPropertyChanged(nameof(GearLifeLeechRateInc)); } } }
    public double GearLifeRegenFixed { get { return gearLifeRegenFixed; } set { if (gearLifeRegenFixed != value) { gearLifeRegenFixed = value; OnGearLifeRegenFixedChanged(); OnPropertyChanged(nameof(GearLifeRegenFixed)); } } }
    public double GearLifeRegenPercentage { get { return gearLifeRegenPercentage; } set { if (gearLifeRegenPercentage != value) { gearLifeRegenPercentage = value; OnGearLifeRegenPercentageChanged(); OnPropertyChanged(nameof(GearLifeRegenPercentage)); } } }

    /// <summary>
    /// Results of the last BuildTotals run, stored as plain fields without change notification;
    /// only the label properties notify. They are assigned at the very end of BuildTotals.
    /// </summary>
    [JsonIgnore]
    public double MaxLife;
    [JsonIgnore]
    public double MaxMana;
    [JsonIgnore]
    public double MaxES;
    [JsonIgnore]
    public double TotalManaRegen;
    [JsonIgnore]
    public double MaxManaLeech;
    [JsonIgnore]
    public double MaxManaLeechPerInstance;
    [JsonIgnore]
    public double TotalLifeRegen;
    [JsonIgnore]
    public double MaxLifeLeech;
    [JsonIgnore]
    public double MaxLifeLeechPerInstance;
    [JsonIgnore]
    public double TotalESRegen;
    [JsonIgnore]
    public double MaxESLeech;
    [JsonIgnore]
    public double MaxESLeechPerInstance;

    /// <summary>
    /// Changing an aura level rebuilds totals, but BuildTotals takes aura contributions from
    /// skilltree.Auras.AuraValue rather than from these fields.
    /// </summary>
    [JsonIgnore]
    public int VitalityLevel { get { return vitalityLevel; } set { if (vitalityLevel != value) { vitalityLevel = value; OnVitalityLevelChanged(); OnPropertyChanged(nameof(VitalityLevel)); } } }
    [JsonIgnore]
    public int ClarityLevel { get { return clarityLevel; } set { if (clarityLevel != value) { clarityLevel = value; OnClarityLevelChanged(); OnPropertyChanged(nameof(ClarityLevel)); } } }
    [JsonIgnore]
    public int DisciplineLevel { get { return disciplineLevel; } set { if (disciplineLevel != value) { disciplineLevel = value; OnDisciplineLevelChanged(); OnPropertyChanged(nameof(DisciplineLevel)); } } }

    /// <summary>
    /// String.Equals compares by value and accepts nulls, so rewriting identical text raises no
    /// PropertyChanged.
    /// </summary>
    [JsonIgnore]
    public string TotalManaLabel { get { return totalManaLabel; } set { if (String.Equals(totalManaLabel, value) == false) { totalManaLabel = value; OnPropertyChanged(nameof(TotalManaLabel)); } } }
    [JsonIgnore]
    public string TotalManaRegenLabel { get { return totalManaRegenLabel; } set { if (String.Equals(totalManaRegenLabel, value) == false) { totalManaRegenLabel = value; OnPropertyChanged(nameof(TotalManaRegenLabel)); } } }
    [JsonIgnore]
    public string MaxManaLeechLabel { get { return maxManaLeechLabel; } set { if (String.Equals(maxManaLeechLabel, value) == false) { maxManaLeechLabel = value; OnPropertyChanged(nameof(MaxManaLeechLabel)); } } }

    [JsonIgnore]
    public string TotalESLabel { get { return totalESLabel; } set { if (String.Equals(totalESLabel, value) == false) { totalESLabel = value; OnPropertyChanged(nameof(TotalESLabel)); } } }
    [JsonIgnore]
    public string TotalESRegenLabel { get { return totalESRegenLabel; } set { if (String.Equals(totalESRegenLabel, value) == false) { totalESRegenLabel = value; OnPropertyChanged(nameof(TotalESRegenLabel)); } } }
    [JsonIgnore]
    public string MaxESLeechLabel { get { return maxESLeechLabel; } set { if (String.Equals(maxESLeechLabel, value) == false) { maxESLeechLabel = value; OnPropertyChanged(nameof(MaxESLeechLabel)); } } }

    [JsonIgnore]
    public string TotalLifeLabel { get { return totalLifeLabel; } set { if (String.Equals(totalLifeLabel, value) == false) { totalLifeLabel = value; OnPropertyChanged(nameof(TotalLifeLabel)); } } }
    [JsonIgnore]
    public string TotalLifeRegenLabel { get { return totalLifeRegenLabel; } set { if (String.Equals(totalLifeRegenLabel, value) == false) { totalLifeRegenLabel = value; OnPropertyChanged(nameof(TotalLifeRegenLabel)); } } }
    [JsonIgnore]
    public string MaxLifeLeechLabel { get { return maxLifeLeechLabel; } set { if (String.Equals(maxLifeLeechLabel, value) == false) { maxLifeLeechLabel = value; OnPropertyChanged(nameof(MaxLifeLeechLabel)); } } }

    /// <summary>
    /// Every On...Changed handler below simply triggers a full recalculation; none updates a single
    /// total incrementally.
    /// </summary>
    public void OnGearManaChanged()
    {
      this.BuildTotals();
    }

    public void OnGearManaRegenChanged()
    {
      this.BuildTotals();
    }

    public void OnGearFlatManaRegenChanged()
    {
      this.BuildTotals();
    }

    public void OnGearPercentageManaRegenChanged()
    {
      this.BuildTotals();
    }

    public void OnGearManaIncChanged()
    {
      this.BuildTotals();
    }

    public void OnGearManaLeechRateIncChanged()
    {
      this.BuildTotals();
    }

    public void OnGearIntChanged()
    {
      this.BuildTotals();
    }

    public void OnGearStrChanged()
    {
      this.BuildTotals();
    }

    public void OnGearDexChanged()
    {
      this.BuildTotals();
    }

    public void OnGearIntPChanged()
    {
      this.BuildTotals();
    }

    public void OnGearStrPChanged()
    {
      this.BuildTotals();
    }

    public void OnGearDexPChanged()
    {
      this.BuildTotals();
    }

    public void OnGearESChanged()
    {
      this.BuildTotals();
    }

    public void OnShieldESChanged()
    {
      this.BuildTotals();
    }

    public void OnGearESIncChanged()
    {
      this.BuildTotals();
    }

    public void OnGearESRegenFixedChanged()
    {
      this.BuildTotals();
    }

    public void OnGearESRegenPercentageChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeToESConversionChanged()
    {
      this.BuildTotals();
    }

    public void OnGearESAsMaximumManaChanged()
    {
      this.BuildTotals();
    }

    public void OnClarityLevelChanged()
    {
      this.BuildTotals();
    }

    public void OnVitalityLevelChanged()
    {
      this.BuildTotals();
    }

    public void OnDisciplineLevelChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeIncChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeRegenFixedChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeRegenPercentageChanged()
    {
      this.BuildTotals();
    }

    public void OnGearLifeLeechRateIncChanged()
    {
      this.BuildTotals();
    }

    /// <summary>
    /// Requires a non-null skilltree with a valid ClassIndex. Tree values are the "+" stat minus
    /// the "-" stat, and the percent bonus multiplies the combined sum of base, tree and gear.
    /// </summary>
    public void BuildAttributeTotals()
    {
      this.BaseStr = BaseStrArray[skilltree.ClassIndex];
      this.BaseInt = BaseIntArray[skilltree.ClassIndex];
      this.BaseDex = BaseDexArray[skilltree.ClassIndex];

      this.TreeStr = skilltree.StatsTotal["+ to Strength"] - skilltree.StatsTotal["- to Strength"];
      this.TreeInt = skilltree.StatsTotal["+ to Intelligence"] - skilltree.StatsTotal["- to Intelligence"];
      this.TreeDex = skilltree.StatsTotal["+ to Dexterity"] - skilltree.StatsTotal["- to Dexterity"];

      // Example: base 14, tree 30 and gear 56 give 100; with GearIntP at 10 the total is 100 ×
      // 1.10 = 110.
      this.TotalInt = (BaseInt + TreeInt + this.GearInt) * (1 + GearIntP / 100.0);
      this.TotalStr = (BaseStr + TreeStr + this.GearStr) * (1 + GearStrP / 100.0);
      this.TotalDex = (BaseDex + TreeDex + this.GearDex) * (1 + GearDexP / 100.0);
    }

    /// <summary>
    /// CalcN selects the pass: 0 or less treats reserved mana and life as zero and then triggers
    /// reservation recalculation, while 1 or more includes reservation-based bonuses and skips that
    /// recalculation.
    /// </summary>
    public void BuildTotals(int CalcN = 0)
    {
      // These guards keep the BuildAttributeTotals array lookups in range and prevent null access.
      if (skilltree == null) return;
      if (skilltree.ClassIndex < 0) return;
      double MaxEnergyShield = 0;

      BuildAttributeTotals();

      // Example at level 90 with 110 intelligence: 36 + 540 + trunc(55) = 631, before adding gear
      // and tree flat mana. The local MaxMana hides the field of the same name until it is copied
      // back at the end.
      double BaseMaxMana = 36 + 6 * skilltree.CharLevel + Math.Truncate(this.TotalInt / 2.0) + GearMana + skilltree.StatsTotal["+ to maximum Mana"];
      // Increased-mana percentages add together before multiplying: 631 with 50% total becomes
      // 946.5.
      double MaxMana = BaseMaxMana * (1 + (skilltree.StatsTotal["% increased maximum Mana"] + GearManaInc) / 100.0);

      // On a positive pass, reserved mana is App.skilltree's stored MaxMana minus the mana left
      // after auras; on the next line, Heralds turns a percentage of it into flat energy shield.
      double MaxManaReserved = 0;
      if (CalcN <= 0)
      {
        MaxManaReserved = 0;
      }
      else
      {
        MaxManaReserved = App.skilltree.LifeManaESStats.MaxMana - App.skilltree.Auras.ManaAfterReservation;
      }
      // Reserved life is found the same way; it feeds only the armour bonus below.
      double MaxLifeReserved = 0;
      if (CalcN <= 0)
      {
        MaxLifeReserved = 0;
      }
      else
      {
        MaxLifeReserved = App.skilltree.LifeManaESStats.MaxLife - App.skilltree.Auras.LifeAfterReservation;
      }

      //Mana reservations
      double Heralds = (skilltree.StatsTotal["Grants maximum Energy Shield equal to % of your Reserved Mana to you"] / 100.0 * MaxManaReserved);
      // Example: 1000 reserved life at 10% gives +100 armour, which is written as an attribute
      // line on a special tree node so the tree's own stat totals can pick it up.
      double Steel = Math.Round(MaxLifeReserved * (skilltree.StatsTotal["Grants Armour equal to % of your Reserved Life to you"] / 100.0));
      if (Steel > 0)
      {
        string[] lines = { "+" + Steel.ToString() + " to Armour" };
        skilltree.SkillNodes[(int)SpecialNodes.ArmourFromReservedLifeBonuses].Attributes = lines;
        skilltree.SkillNodes[(int)SpecialNodes.ArmourFromReservedLifeBonuses].IsActive = true;
      }
      else
      {
        skilltree.SkillNodes[(int)SpecialNodes.ArmourFromReservedLifeBonuses].Attributes = null;
        skilltree.SkillNodes[(int)SpecialNodes.ArmourFromReservedLifeBonuses].IsActive = false;
      }

      // Uses mana before increases, then applies the mana increases, energy shield increases and
      // Int/5 together. Example: 631 base at 20% gives 126.2, and a 100% combined increase makes
      // it 252.4. The result is added after energy shield scaling below, so it is not increased
      // twice.
      double ManaGainedAsES = BaseMaxMana * ((skilltree.StatsTotal["Gain % of Maximum Mana as Extra Maximum Energy Shield"] + GearESAsMaximumMana) / 100.0) * (1 + (skilltree.StatsTotal["% increased maximum Mana"] + skilltree.StatsTotal["% increased maximum Energy Shield"] + this.TotalInt / 5.0 + GearESInc + GearManaInc) / 100.0);

      // Life base follows the same pattern as mana: 38 + 12 per level + half strength truncated,
      // plus gear and tree flat life.
      double MaxLife = 38 + 12 * skilltree.CharLevel + Math.Truncate(this.TotalStr / 2.0) + GearLife + skilltree.StatsTotal["+ to maximum Life"];
      // With Crimson Power, gear energy shield minus 6 per level is added as flat life before the
      // increases; energy shield itself is zeroed later.
      if (skilltree.IsActive("Crimson Power"))
      {
        MaxLife += GearES - (6 * skilltree.CharLevel);
      }
      MaxLife = MaxLife * (1 + (skilltree.StatsTotal["% increased maximum Life"] - skilltree.StatsTotal["% reduced maximum Life"] + GearLifeInc) / 100.0);

      // Flat energy shield includes the Discipline aura, the Heralds amount, and the converted
      // share of life after increases. This must run before the next line reduces life.
      MaxEnergyShield = GearES + skilltree.StatsTotal["+ to maximum Energy Shield"] + skilltree.Auras.AuraValue("Discipline", true) + Heralds + MaxLife * GearLifeToESConversion / 100.0;
      // Example: 4000 life with 30% conversion sends 1200 to flat energy shield and leaves 2800
      // life.
      MaxLife = MaxLife * (100 - GearLifeToESConversion) / 100.0;
      // Every 5 intelligence gives 1% increased energy shield, so 110 intelligence adds 22% to the
      // other increases.
      MaxEnergyShield = MaxEnergyShield * (1 + (skilltree.StatsTotal["% increased maximum Energy Shield"] + this.TotalInt / 5.0 + GearESInc) / 100.0) + ManaGainedAsES;

      double MaxEnergyShieldFromShield = ShieldES * (1 + (skilltree.StatsTotal["% increased maximum Energy Shield"] + this.TotalInt / 5.0 + skilltree.StatsTotal["% increased Defences from equipped Shield"] + skilltree.StatsTotal["% increased Energy Shield from equipped Shield"] + GearESInc) / 100.0);
      // Multipliers named "more" and "less" act separately on the combined body and shield energy
      // shield, after all additive increases.
      MaxEnergyShield = (MaxEnergyShield + MaxEnergyShieldFromShield) * (1 + skilltree.StatsTotal["% more maximum Energy Shield"] / 100.0) * (1 - skilltree.StatsTotal["% less Energy Shield"] / 100.0);
      // The Agnostic discards all energy shield; later energy shield regen and leech are computed
      // from zero.
      if (skilltree.IsActive("The Agnostic"))
      {
        MaxEnergyShield = 0;
      }

      // Total mana leech is capped at 20% of maximum mana per second, and each leech instance
      // recovers 2%; both use maximum mana before any Blood Magic zeroing.
      this.MaxManaLeech = MaxMana * (0.20 * (1 + skilltree.StatsTotal["% increased Maximum total Recovery per second from Mana Leech"] * 0.01));
      this.MaxManaLeechPerInstance = MaxMana * 0.02 * (1.0 + (skilltree.StatsTotal["% increased total Recovery per second from Mana Leech"] + GearManaLeechRateInc) * 0.01);

      // Base mana regen is 1.75% of maximum mana plus the gear percentage, then Clarity and flat
      // regen are added before the regen-rate increase is applied.
      double ManaRegen = MaxMana * (0.0175 + GearPercentageManaRegen / 100.0) + skilltree.Auras.AuraValue("Clarity", true) + GearFlatManaRegen + skilltree.StatsTotal["+ Mana Regenerated per second"];
      this.TotalManaRegen = ManaRegen * (1 + (skilltree.StatsTotal["% increased Mana Regeneration Rate"] + GearManaRegen) / 100.0);

      // Chaos Inoculation sets life to 1 at this point, so the life regen and life leech below use
      // 1 while mana values already use the earlier totals.
      if (skilltree.IsActive("Chaos Inoculation"))
      {
        MaxLife = 1;
      }
      double Vitality = skilltree.Auras.AuraValue("Vitality", false);
      bool VaalPactActive = skilltree.IsActive("Vaal Pact");
      // Zealot's Oath moves all life regen, both percentage and flat, onto energy shield and
      // zeroes life regen; Vaal Pact zeroes that regen in either branch.
      if (skilltree.IsActive("Zealot's Oath"))
      {
        TotalLifeRegen = 0;
        TotalESRegen = VaalPactActive ? 0 : (MaxEnergyShield * (skilltree.StatsTotal["% of Life Regenerated per second"] + GearLifeRegenPercentage + GearESRegenPercentage) / 100.0 + GearLifeRegenFixed + GearESRegenFixed + Vitality) * (1.0 - skilltree.StatsTotal["% less Life Regeneration Rate"] * 0.01);
      }
      else
      {
        // Percentage life regen is taken from life after conversion and CI, then flat regen and
        // Vitality are added, and the whole amount is scaled down by "less" regen.
        TotalLifeRegen = VaalPactActive ? 0 : (MaxLife * (skilltree.StatsTotal["% of Life Regenerated per second"] + GearLifeRegenPercentage) / 100.0 + GearLifeRegenFixed + Vitality) * (1.0 - skilltree.StatsTotal["% less Life Regeneration Rate"] * 0.01);
        // Without Zealot's Oath, energy shield regen comes only from gear.
        TotalESRegen = MaxEnergyShield * GearESRegenPercentage / 100.0 + GearESRegenFixed;
      }
      // The life leech cap is 20% of life per second, raised by "increased" and lowered
      // multiplicatively by "less".
      this.MaxLifeLeech = MaxLife * (0.20 * (1 + skilltree.StatsTotal["% increased Maximum total Recovery per second from Life Leech"] * 0.01) * (1 - skilltree.StatsTotal["% less maximum Total Recovery per Second from Life Leech"] * 0.01));
      this.MaxLifeLeechPerInstance = MaxLife * 0.02 * (1.0 + (skilltree.StatsTotal["% increased total Recovery per second from Life Leech"] + GearLifeLeechRateInc) * 0.01);
      // Vaal Pact doubles both the life leech cap and the per-instance rate.
      if (VaalPactActive)
      {
        this.MaxLifeLeech *= 2;
        this.MaxLifeLeechPerInstance *= 2;
      }
      // Labels show the total, then the per-instance amount in brackets, both truncated: for
      // example "560 [56]".
      this.MaxLifeLeechLabel = string.Format("{0:0} [{1:0}]", Math.Truncate(this.MaxLifeLeech), Math.Truncate(this.MaxLifeLeechPerInstance));
      // The energy shield leech cap is 10% of maximum energy shield, and only that total cap is
      // doubled by Ghost Reaver.
      this.MaxESLeech = MaxEnergyShield * (0.10 * (1 + skilltree.StatsTotal["% increased Maximum total Recovery per second from Energy Shield Leech"] * 0.01));
      this.MaxESLeechPerInstance = MaxEnergyShield * 0.02 * (1.0 + skilltree.StatsTotal["% increased total Recovery per second from Energy Shield Leech"] * 0.01);
      if (skilltree.IsActive("Ghost Reaver"))
      {
        this.MaxESLeech *= 2;
      }
      // Blood Magic and Sanguimancy zero mana after its dependent values were computed, so labels
      // and stored fields read 0. MaxMana here is the local variable, and MaxManaLeech is the
      // field.
      if (skilltree.IsActive("Blood Magic") || skilltree.IsActive("Sanguimancy"))
      {
        MaxMana = MaxManaLeech = this.MaxManaLeechPerInstance = this.TotalManaRegen = 0;
      }
      // Crimson Power zeroes every energy shield result, because its energy shield was already
      // added to life above.
      if (skilltree.IsActive("Crimson Power"))
      {
        MaxEnergyShield = TotalESRegen = MaxESLeech = this.MaxESLeechPerInstance = 0;
      }
      this.MaxESLeechLabel = string.Format("{0:0} [{1:0}]", Math.Truncate(this.MaxESLeech), Math.Truncate(this.MaxESLeechPerInstance));

      // Labels are set before the public result fields; any PropertyChanged listener that reads
      // MaxLife, MaxMana or MaxES during these notifications still sees the previous run's values.
      this.TotalManaLabel = string.Format("{0:0}", MaxMana);
      this.TotalManaRegenLabel = string.Format("{0:0.0}", this.TotalManaRegen);
      this.MaxManaLeechLabel = string.Format("{0:0} [{1:0}]", Math.Truncate(this.MaxManaLeech), Math.Truncate(this.MaxManaLeechPerInstance));

      this.TotalESLabel = string.Format("{0:0}", MaxEnergyShield);
      this.TotalESRegenLabel = string.Format("{0:0.0}", this.TotalESRegen);

      this.TotalLifeLabel = string.Format("{0:0}", MaxLife);
      this.TotalLifeRegenLabel = string.Format("{0:0.0}", this.TotalLifeRegen);

      // Copying the locals to the fields makes these totals available to
      // App.skilltree.LifeManaESStats readers on the next reservation pass.
      this.MaxLife = MaxLife;
      this.MaxMana = MaxMana;
      this.MaxES = MaxEnergyShield;

      // Only the non-positive pass asks the auras to recalculate reservation; the positive pass
      // skips it.
      if (CalcN < 1)
      {
        App.skilltree.Auras.CalculateReserve();
      }

      // Sustain is recalculated on every pass that gets past the early returns, including a
      // positive CalcN pass.
      App.skilltree.MainSkillSustain.CalculateSustain(false);
      Initializing = false;
    }

    #region INotifyPropertyChanged Members
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    #endregion
    /// <summary>
    /// Uses the null-conditional operator, so the event is raised only when a handler is
    /// subscribed.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

  }

}
