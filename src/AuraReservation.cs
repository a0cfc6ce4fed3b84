/*
 * Tracks a fixed list of reservation skills and works out how much life and mana stays unreserved,
 * along with per-level effect values for some of them. Each Aura in Auras holds its own settings.
 * When Init subscribes to the collection, each aura's property changes go through AurasChanged.
 * Depending on the property, that handler either recalculates reservation with CalculateReserve or
 * asks the skill tree to rebuild its totals through UpdateTotals. CalculateReserve reads modifiers
 * from skilltree.StatsTotal, writes each aura's ReserveModified, then sums the active auras into a
 * life pool and a mana pool and publishes LifeAfterReservation and ManaAfterReservation. AuraValue
 * scales a per-level table entry by the aura-effect stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PropertyChanged;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace POEMate
{
    public class AuraReservation : INotifyPropertyChanged
    {
        private ObservableCollection<Aura> _auras;
        private double _GlobalReserveReduce;
        private double _GlobalAuraEffectIncrease;
        /// <summary>
        /// Plain field with no change notification. The EssenceWorm branch of AurasChanged sets it
        /// to 40 for each active aura flagged EssenceWorm, and CalculateReserve subtracts it inside
        /// the efficiency multiplier.
        /// </summary>
        public double GlobalReserveIncrease;
        [JsonIgnore]
        private SkillTree skilltree;
        [JsonIgnore]
        bool Initializing;
        private int lifeafterreservation;
        private int manaafterreservation;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        public ObservableCollection<Aura> Auras
        {
            get => _auras; set
            {

                // Assigning the same collection instance raises no notification. The setter itself
                // never attaches Auras_CollectionChanged; Init(bool) does that right after
                // creating a new collection.
                if (Equals(Auras, value))
                {
                    return;
                }
                _auras = value;
                OnPropertyChanged(nameof(Auras));
            }
        }

        public double GlobalReserveReduce
        {
            get => _GlobalReserveReduce; set
            {

                // Exact double comparison, so an unchanged value skips the reservation
                // recalculation. The field is stored before the handler runs so that
                // CalculateReserve reads the new value.
                if (_GlobalReserveReduce == value)
                {
                    return;
                }
                _GlobalReserveReduce = value;
                OnGlobalReserveReduceChanged();
                OnPropertyChanged(nameof(GlobalReserveReduce));
            }
        }

        public double GlobalAuraEffectIncrease
        {
            get => _GlobalAuraEffectIncrease; set
            {

                if (_GlobalAuraEffectIncrease == value)
                {
                    return;
                }
                // Stored first so that UpdateTotals, which rebuilds stats that read AuraValue,
                // sees the new global effect increase.
                _GlobalAuraEffectIncrease = value;
                OnGlobalAuraEffectIncreaseChanged();
                OnPropertyChanged(nameof(GlobalAuraEffectIncrease));
            }
        }

        /// <summary>
        /// The key is either an aura name or "Name_Suffix", and the text before the first
        /// underscore picks the aura, e.g. "Haste_Cast" selects Haste. An unknown key returns 0.
        /// The result is table[level] × (1 + (tree increased effect +
        /// GlobalAuraEffectIncrease)/100) × (1 + more effect/100, for IsAura only). For example, a
        /// table entry of 50 with 20% increased and no more effect gives 50 × 1.2 = 60. Round
        /// floors the result.
        /// </summary>
        public double AuraValue(string AuraStatName, bool Round = true)
        {
            if (!(AuraLevelValues.ContainsKey(AuraStatName))) return 0;
            int separatorIndex = AuraStatName.IndexOf("_");
            // An underscore at index 0 is not treated as a separator, so the whole key is then
            // used as the name.
            string AuraName = (separatorIndex > 0) ? AuraStatName.Remove(separatorIndex) : AuraStatName;
            // First throws if no aura has this name. Every key that Init(bool) registers has a
            // prefix that matches a name in the list.
            Aura aura = Auras.First(p => p.Name == AuraName);
            if (aura.VictarioInfluence)
                return 0;
            // An inactive aura gets level 0 from ActiveAuraLevel, and every table holds 0 at index
            // 0, so its value is 0.
            double Result = AuraLevelValues[AuraStatName][ActiveAuraLevel(AuraName)] *
                (((skilltree.StatsTotal["% increased effect of Non-Curse Auras you Cast"] + GlobalAuraEffectIncrease) / 100) + 1)
                * (1 + (aura.IsAura ? skilltree.StatsTotal["Auras from your Skills have % more Effect on you"] * 0.01 : 0));
            if (Round)
            {
                Result = Math.Floor(Result);
            }
            return Result;
        }

        /// <summary>
        /// Effective level is level plus (EmpowerLevel − 1), with the empower part never negative,
        /// clamped to 0–30 to match the 31-entry tables. For example, level 20 with EmpowerLevel 4
        /// gives 23, and level 29 with EmpowerLevel 4 gives 32, which is clamped to 30. Inactive
        /// auras return 0.
        /// </summary>
        public int ActiveAuraLevel(string AuraName)
        {
            if (!(Auras.First(p => p.Name == AuraName).Active))
                return 0;
            Aura Source = Auras.First(p => p.Name == AuraName);
            int L = Source.level + ((Source.EmpowerLevel - 1) < 0 ? 0 : (Source.EmpowerLevel - 1));
            if (L >= 0)
            {
                if (L > 30)
                    return 30;
                return L;
            }
            return 0;
        }

        /// <summary>
        /// Each per-level table has 31 entries indexed by ActiveAuraLevel from 0 to 30. Index 0
        /// holds 0 so that an inactive aura contributes nothing.
        /// </summary>
        [JsonIgnore]
        private readonly double[] ClarityLevels = new double[31] { 0,
        2.9, 4.4, 6.5, 8.4, 10.4, 12.5,
        14.5, 16, 17.5, 19, 20.5, 22.5,
        23.5, 25, 26.5, 28, 29.5, 31,
        32, 33, 34, 34, 36, 37,
        38, 39, 40, 41, 42, 43 };

        [JsonIgnore]
        private readonly double[] DisciplineLevels = new double[31] { 0,
        60, 69, 76, 85, 94, 103,
        114, 124, 136, 143, 147, 156,
        165, 171, 179, 185, 192, 200,
        205, 217, 221, 231, 238, 250,
        262, 269, 284, 294, 304, 314};

        [JsonIgnore]
        private readonly double[] VitalityLevels = new double[31] { 0,
        15, 26.5, 42, 57.5, 73, 88.4,
        103.9, 115.5, 127.1, 138.8, 150.2, 161.9,
        173.5, 185.1, 196.8, 208.2, 219.9, 231.5,
        239.2, 247, 254.8, 262.5, 270.1, 277.9,
        285.6, 293.4, 301.1, 308.9, 316.6, 324.4};

        [JsonIgnore]
        private readonly double[] PurityOfElementsLevels = new double[31] { 0,
        12, 13, 14, 15, 15, 16,
        17, 18, 19, 20, 20, 21,
        22, 23, 24, 25, 25, 26,
        27, 27, 28, 29, 29, 30,
        31, 31, 32, 33, 33, 34  };

        /// <summary>
        /// Entries are written as n − 18, giving 22 at level 1 up to 51 at level 30. The same array
        /// serves the three single-element purity keys.
        /// </summary>
        [JsonIgnore]
        private readonly double[] PurityOfElementLevels = new double[31] { 0,
        40 - 18, 41 - 18, 42 - 18, 43 - 18, 44 - 18, 45 - 18, 46 - 18, 47 - 18, 48 - 18, 49 - 18,
        50 - 18, 51 - 18, 52 - 18, 53 - 18, 54 - 18, 55 - 18, 56 - 18, 57 - 18, 58 - 18, 59 - 18,
        60 - 18, 61 - 18, 62 - 18, 63 - 18, 64 - 18, 65 - 18, 66 - 18, 67 - 18, 68 - 18, 69 - 18  };

        /// <summary>
        /// Shared by the three "_Max" keys registered in Init(bool).
        /// </summary>
        [JsonIgnore]
        private readonly double[] PurityOfElementMaxResLevels = new double[31] { 0,
        0, 0, 0, 0, 1, 1,
        1, 1, 1, 1, 2, 2,
        2, 2, 2, 2, 3, 3,
        3, 4, 4, 4, 5, 5,
        5, 5, 5, 5, 5, 5};

        /// <summary>
        /// Reached through the "Haste_Attack" key. HasteCastLevels below is reached through
        /// "Haste_Cast".
        /// </summary>
        [JsonIgnore]
        private readonly double[] HasteAttackLevels = new double[31] { 0,
        9, 10, 10, 10, 11, 11,
        11, 12, 12, 12, 13, 13,
        13, 14, 14, 15, 15, 16,
        16, 16, 17, 17, 17, 18,
        18, 18, 19, 19, 19, 20};

        [JsonIgnore]
        private readonly double[] HasteCastLevels = new double[31] { 0,
        9, 9, 10, 10, 10, 11,
        11, 11, 12, 12, 12, 13,
        13, 13, 14, 14, 15, 15,
        16, 16, 16, 17, 17, 17,
        18, 18, 18, 19, 19, 19 };

        [JsonIgnore]
        private readonly double[] DeterminationLevels = new double[31] { 0,
        32, 33, 34, 35, 36, 37, 38, 39, 40,
        41, 42, 43, 44, 45, 46, 47, 48, 49,
        50, 51, 52, 53, 54, 55, 56, 57, 58,
        59, 60, 61 };

        /// <summary>
        /// Maps an AuraValue key to its level table. Init(bool) fills it, and several keys point to
        /// the same array instance.
        /// </summary>
        Dictionary<string, double[]> AuraLevelValues = new Dictionary<string, double[]>();

        /// <summary>
        /// Takes the tree from App.skilltree and builds the list without subscribing. Aura property
        /// changes on this instance therefore trigger no recalculation; only the SkillTree
        /// constructor subscribes.
        /// </summary>
        public AuraReservation()
        {
            skilltree = App.skilltree;
            Init(false);
        }

        /// <summary>
        /// The two global setters can trigger CalculateReserve and UpdateTotals on their own. After
        /// every aura is reset, the after-reservation values are overwritten with the tree's full
        /// max life and mana.
        /// </summary>
        public void Reset()
        {
            GlobalReserveReduce = 0;
            GlobalAuraEffectIncrease = 0;
            GlobalReserveIncrease = 0;
            foreach (Aura aura in Auras)
            {
                aura.Reset();
            }
            LifeAfterReservation = (int)(skilltree.LifeManaESStats.MaxLife);
            ManaAfterReservation = (int)(skilltree.LifeManaESStats.MaxMana);
        }

        /// <summary>
        /// The only constructor that subscribes to aura changes, so reservation stays live as auras
        /// are edited.
        /// </summary>
        public AuraReservation(SkillTree tree)
        {
            skilltree = tree;
            Init(true);
        }

        /// <summary>
        /// Builds the default list first so that Init(donor) has every aura name to look up by.
        /// </summary>
        public AuraReservation(AuraReservationState donor)
        {
            this.skilltree = App.skilltree;
            Init(false);
            Init(donor);
        }

        public AuraReservation(AuraReservation donor)
        {
            this.skilltree = App.skilltree;
            Init(false);
            Init(donor);
        }

        /// <summary>
        /// Every aura is deactivated first because a snapshot holds only the auras that were
        /// active. Each stored state is then applied to the aura with the same name, and First
        /// throws for a name not in the list. The two global setters can recalculate, and SyncAuras
        /// refreshes the auras panel afterwards.
        /// </summary>
        public void Init(AuraReservationState donor)
        {
            foreach (Aura aura in Auras)
            {
                aura.Active = false;
            }
            foreach (AuraState aura in donor.AuraStates)
            {
                Auras.First(p => p.Name == aura.Name).Init(aura);
            }
            GlobalReserveReduce = donor.GlobalReserveReduce;
            GlobalReserveIncrease = donor.GlobalReserveIncrease;
            GlobalAuraEffectIncrease = donor.GlobalAuraEffectIncrease;
            App.UI.AurasPanelControl.SyncAuras();
        }

        /// <summary>
        /// Copies every donor aura by name, active or not, without deactivating anything first.
        /// Globals and the UI sync follow as in the snapshot overload.
        /// </summary>
        public void Init(AuraReservation donor)
        {
            foreach (Aura aura in donor.Auras)
            {
                Auras.First(p => p.Name == aura.Name).Init(aura);
            }
            GlobalReserveReduce = donor.GlobalReserveReduce;
            GlobalReserveIncrease = donor.GlobalReserveIncrease;
            GlobalAuraEffectIncrease = donor.GlobalAuraEffectIncrease;
            App.UI.AurasPanelControl.SyncAuras();
        }

        /// <summary>
        /// Replaces the whole collection with the default list: levels of 20, and Midnight Bargain
        /// flagged UniqueItem with no level. Subscribing before the Adds lets
        /// Auras_CollectionChanged hook each new aura. Dictionary.Add throws on a duplicate key, so
        /// this overload runs once per instance; each constructor calls it exactly once.
        /// </summary>
        public void Init(bool Subscribe = true)
        {
            Auras = new ObservableCollection<Aura>();
            if (Subscribe) { Auras.CollectionChanged += Auras_CollectionChanged; }
            Auras.Add(new Aura { Name = "Clarity", IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Vitality", IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Arctic Armour", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Herald of Ice", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Herald of Thunder", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Herald of Ash", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Herald of Agony", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Herald of Purity", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Hatred", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Anger", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Wrath", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Pride", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Grace", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Determination", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Haste", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Zealotry", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Malevolence", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Envy", PercentageReserve = 50, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Discipline", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Purity of Ice", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Purity of Fire", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Purity of Lightning", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Purity of Elements", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Aspect of the Avian", PercentageReserve = 35, Level = 20 });
            Auras.Add(new Aura { Name = "Aspect of the Cat", PercentageReserve = 35, Level = 20 });
            Auras.Add(new Aura { Name = "Aspect of the Crab", PercentageReserve = 35, Level = 20 });
            Auras.Add(new Aura { Name = "Aspect of the Spider", PercentageReserve = 35, Level = 20 });
            Auras.Add(new Aura { Name = "Dread Banner", PercentageReserve = 10, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "War Banner", PercentageReserve = 10, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Flesh and Stone", PercentageReserve = 35, Level = 20 });
            Auras.Add(new Aura { Name = "Blood and Sand", PercentageReserve = 25, Level = 20 });
            Auras.Add(new Aura { Name = "Blasphemy", PercentageReserve = 35, IsAura = true, Level = 20 });
            Auras.Add(new Aura { Name = "Midnight Bargain", PercentageReserve = 30, UniqueItem = true });
            AuraLevelValues.Add("Discipline", DisciplineLevels);
            AuraLevelValues.Add("Vitality", VitalityLevels);
            AuraLevelValues.Add("Clarity", ClarityLevels);
            AuraLevelValues.Add("Purity of Fire", PurityOfElementLevels);
            AuraLevelValues.Add("Purity of Ice", PurityOfElementLevels);
            AuraLevelValues.Add("Purity of Lightning", PurityOfElementLevels);
            AuraLevelValues.Add("Purity of Fire_Max", PurityOfElementMaxResLevels);
            AuraLevelValues.Add("Purity of Ice_Max", PurityOfElementMaxResLevels);
            AuraLevelValues.Add("Purity of Lightning_Max", PurityOfElementMaxResLevels);
            AuraLevelValues.Add("Purity of Elements", PurityOfElementsLevels);
            AuraLevelValues.Add("Haste_Attack", HasteAttackLevels);
            AuraLevelValues.Add("Haste_Cast", HasteCastLevels);
            AuraLevelValues.Add("Determination", DeterminationLevels);
        }  // Init

        /// <summary>
        /// Hooks each aura that enters the collection and unhooks each one that leaves. The cast
        /// assumes every item implements INotifyPropertyChanged.
        /// </summary>
        private void Auras_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems) ((INotifyPropertyChanged)item).PropertyChanged -= AurasChanged;
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems) ((INotifyPropertyChanged)item).PropertyChanged += AurasChanged;
            }
        }

        /// <summary>
        /// Two independent switches run in turn, so Active or EmpowerLevel first recalculates
        /// reservation and then rebuilds effect totals.
        /// </summary>
        private void AurasChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!Initializing)
            {
                switch (propertyChangedEventArgs.PropertyName)
                {
                    case "Active":
                    case "FlatReserve":
                    case "LocalReserveReduce":
                    case "BloodMagicLevel":
                    case "EnlightenLevel":
                    case "NumberOfCurses":
                    case "EmpowerLevel": // single aura reserve change
                        {
                            CalculateReserve();
                        }
                        break;
                    case "EssenceWorm": // single aura reserve change, global aura efficiency change
                        {
                            // Counts every active EssenceWorm aura across the list. Two such auras
                            // give 80, which lowers the efficiency multiplier by 0.8 for all
                            // auras. CalculateReserve also zeroes the flagged aura's own cost.
                            GlobalReserveIncrease = Auras.Count(p => p.Active && p.EssenceWorm) * 40;
                            CalculateReserve();
                        }
                        break;
                }
                switch (propertyChangedEventArgs.PropertyName)
                {
                    case "Active":
                    case "VictarioInfluence":
                    case "Level":
                    case "EmpowerLevel": // aura effect change
                        {
                            // The sender is the aura whose property changed. Its name picks which
                            // totals UpdateTotals rebuilds.
                            UpdateTotals(((Aura)sender).Name);
                        }
                        break;

                }

            }
        }
        /// <summary>
        /// An empty name rebuilds both kinds of totals. Discipline, Vitality and Clarity rebuild
        /// life, mana and ES totals, while any name containing "Purity", plus Haste and
        /// Determination, rebuild the tree's stat totals. Other names do nothing. The checks go
        /// through App.skilltree, not the skilltree field.
        /// </summary>
        public void UpdateTotals(string Name = "")
        {
            if (Name == "" || Name == "Discipline" || Name == "Vitality" || Name == "Clarity")
            {
                if (App.skilltree != null)
                    if (App.skilltree.LifeManaESStats != null)
                        App.skilltree.LifeManaESStats.BuildTotals(0);
            }
            if (Name == "" || Name.Contains("Purity") || Name == "Haste" || Name == "Determination")
            {
                if (App.skilltree != null)
                    App.skilltree.BuildStatsTotals(true);
            }
        }

        public void OnGlobalReserveReduceChanged()
        { 
            CalculateReserve();
        }

        public void OnGlobalAuraEffectIncreaseChanged()
        {
            UpdateTotals();
        }

        // Total life - life reservation. Can be negative number
        [JsonIgnore]
        public int LifeAfterReservation
        {
            get => lifeafterreservation; set
            {
                if (lifeafterreservation == value)
                    return;
                lifeafterreservation = value;
                OnPropertyChanged(nameof(LifeAfterReservation));
            }
        }

        // Total mana - mana reservation. Can be negative number
        [JsonIgnore]
        public int ManaAfterReservation
        {
            get => manaafterreservation; set
            {
                if (manaafterreservation == value)
                    return;
                manaafterreservation = value;
                OnPropertyChanged(nameof(ManaAfterReservation));
            }
        }

        /// <summary>
        /// Indexed by BloodMagicLevel, clamped at 30. Index 0 holds 100, so an aura with no blood
        /// magic level gets a factor of 1.
        /// </summary>
        [JsonIgnore]
        private static readonly double[] BloodMagicLevels = new double[31] { 100, 245, 242, 239, 237, 234, 232, 229, 226, 224, 221, 218, 216, 213, 211, 208, 205, 203, 200, 197, 196, 193, 190, 187, 184, 181, 178, 175, 172, 169, 166 };

        /// <summary>
        /// Runs two passes. The first computes ReserveModified for every non-unique aura, active or
        /// not. The second adds only active auras into a life pool or a mana pool. Percentage costs
        /// are kept as fractions and flat costs as points. The totals are then applied to the
        /// tree's max life and mana.
        /// </summary>
        public void CalculateReserve()
        {
            double BloodReserve = 0, NonBloodReserve = 0;
            double FlatBloodReserve = 0, FlatNonBloodReserve = 0;
            foreach (Aura aura in Auras.Where(p => !p.UniqueItem))
            {
                // Enlighten level 1 or 0 gives no reduction, and each level above 1 removes 4%.
                // For example, EnlightenLevel 3 gives EL 2 and a factor of 0.92.
                int EL = (aura.EnlightenLevel == 0) ? 0 : aura.EnlightenLevel - 1;
                // Cost is zero for EssenceWorm auras, and for true auras while Mortal Conviction
                // is allocated, except banners.
                if (aura.EssenceWorm || (aura.IsAura && skilltree.IsActive("Mortal Conviction") && !aura.Name.Contains("Banner")))
                {
                    aura.ReserveModified = 0;
                }
                else
                {
                    // The base is PercentageReserve if positive, else FlatReserve. The order is:
                    // floor after the enlighten factor, ceiling after the two "less" stats, floor
                    // after "more" and blood magic, then floor again after the 1.25 empower
                    // factor. For example, 50 with EL 2 gives 46; 10% less gives 41.4, ceiled to
                    // 42; empowered it becomes 52.5, floored to 52.
                    double ResevationPerMs =  Math.Floor(Math.Floor( Math.Ceiling(Math.Floor(
                    (aura.PercentageReserve > 0 ? aura.PercentageReserve : aura.FlatReserve) * (100d - 4 * EL) / 100d) * (100 - skilltree.StatsTotal["% less Mana Reserved"]) / 100 * (100 - skilltree.StatsTotal["% less Mana Reservation of Skills"]) / 100)
                    * (100 + skilltree.StatsTotal["% more Mana Reserved"]) / 100 * (BloodMagicLevels[(aura.BloodMagicLevel > 30) ? 30 : aura.BloodMagicLevel] / 100))
                    * (aura.EmpowerLevel > 0 ? 1.25 : 1));
                    // Efficiency is (100 + global reduce − GlobalReserveIncrease + local + tree
                    // efficiency + this aura's named efficiency stat) / 100. The reserve is
                    // divided by it, floored when the multiplier is above 1 and ceiled otherwise.
                    // For example, 52 / 1.2 = 43.33, which becomes 43.
                    double ReservationEfficiencyMultiplier = ((100 + GlobalReserveReduce - GlobalReserveIncrease + aura.LocalReserveReduce + skilltree.StatsTotal["% increased Mana Reservation Efficiency of Skills"] + skilltree.StatsTotal[aura.Name + " has % increased Mana Reservation Efficiency"]) / 100);
                    // This weirds next lines are due to floating point precesion issues
                    aura.ReserveModified = (ReservationEfficiencyMultiplier > 1) ? (Math.Floor(ResevationPerMs / ReservationEfficiencyMultiplier)) : (Math.Ceiling(ResevationPerMs / ReservationEfficiencyMultiplier));
                }
            }
            foreach (Aura aura in Auras.Where(p => p.Active))
            {
                // Blood magic, PrismGuardian, or any BloodMagicLevel sends this aura's cost to the
                // life pool instead of the mana pool.
                if (aura.IsBloodMagicEnabled || aura.PrismGuardian || aura.BloodMagicLevel > 0)
                {
                    // A percentage cost of 43 adds 0.43 of max. Blasphemy's percentage is
                    // multiplied by NumberOfCurses, so three curses at 43 add 1.29.
                    BloodReserve += (aura.PercentageReserve > 0) ? ((aura.ReserveModified / 100) * (aura.Name == "Blasphemy" ? aura.NumberOfCurses : 1)) : 0;
                    FlatBloodReserve += (aura.FlatReserve > 0) ? aura.ReserveModified : 0;
                }
                else
                {
                    NonBloodReserve += (aura.PercentageReserve > 0) ? ((aura.ReserveModified / 100) * (aura.Name == "Blasphemy" ? aura.NumberOfCurses : 1)) : 0;
                    FlatNonBloodReserve += (aura.FlatReserve > 0) ? aura.ReserveModified : 0;
                }
            }
            // An active Midnight Bargain adds a fixed 0.3 of max life.
            if ((Auras.Count(p => p.Active && p.Name == "Midnight Bargain")) > 0) { BloodReserve += 0.3; };
            // The int cast truncates toward zero. For example, 5000 life with a 0.3 fraction and
            // no flat cost leaves 3500.
            LifeAfterReservation = (int)(skilltree.LifeManaESStats.MaxLife * (1 - BloodReserve) - FlatBloodReserve);
            ManaAfterReservation = (int)(skilltree.LifeManaESStats.MaxMana * (1 - NonBloodReserve) - FlatNonBloodReserve);
            App.skilltree.LifeManaESStats.BuildTotals(1);
        }  // CalculateReserve

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
