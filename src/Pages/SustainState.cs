/*
 * Models the inputs and results of a skill's cost and speed sustain calculation in two forms:
 * SustainState, a plain snapshot with gems kept as name, level and quality, and Sustain, the live
 * object whose property and gem changes call CalculateSustain. Sustain.Current copies
 * App.skilltree.MainSkillSustain into a SustainState, and Sustain.Init(SustainState) rebuilds gems
 * from POEGem.Gems and refreshes the sustain panel slots. Sustain follows PropertyChanged on its
 * main gem and on each support gem as it is added or removed, so level and quality edits
 * recompute. Its gem pick lists come from POEGem.Gems, which must be loaded before a Sustain is
 * created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChanged;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace POEMate
{
    /// <summary>
    /// One gem by name, level and quality; Sustain.Init looks the name up in POEGem.Gems to rebuild
    /// the gem, and the parameterless constructor describes an empty slot named None at level 20,
    /// quality 20.
    /// </summary>
    public class GemState
    {
        public string Name;
        public int Level;
        public int Quality;
        public GemState()
        {
            Name = "None";
            Level = 20;
            Quality = 20;
        }

        public GemState(Gem gem)
        {
            Name = gem.Name;
            Level = gem.Level;
            Quality = gem.Quality;
        }
    }

    /// <summary>
    /// GemsState holds the main gem at index 0 followed by the non-empty supports, as built by
    /// Sustain.Current. NumberOfLinks counts the main gem too, so 6 links means 5 support slots.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SustainState : INotifyPropertyChanged
    {
        public int NumberOfLinks { get; set; }
        public double WeaponBaseAttackSpeed { get; set; }
        public double GearIncSpeed { get; set; }
        public double GearMoreSpeed { get; set; }
        public double GearRedSpeed { get; set; }
        public double GearLessSpeed { get; set; }
        public double GearIncCost { get; set; }
        public double GearRedCost { get; set; }
        public double GearFlatCostReduce { get; set; }
        public bool GearBM { get; set; }
        public double RegenReduce { get; set; }
        public double NumberOfLeechTargets { get; set; }
        public List<GemState> GemsState { get; set; }

        public SustainState()
        {            
            GemsState = new List<GemState>();
            NumberOfLinks = 6;
            NumberOfLeechTargets = 1;

        }

        /// <summary>
        /// Copies every gear and link value from a live Sustain but not its gems; the parameter is
        /// typed Sustain, so these reads use the properties Sustain redeclares with new, not the
        /// SustainState ones.
        /// </summary>
        public void Init(Sustain donor)
        {
            WeaponBaseAttackSpeed = donor.WeaponBaseAttackSpeed;
            GearIncCost = donor.GearIncCost;
            GearRedCost = donor.GearRedCost;
            GearIncSpeed = donor.GearIncSpeed;
            GearRedSpeed = donor.GearRedSpeed;
            GearMoreSpeed = donor.GearMoreSpeed;
            GearLessSpeed = donor.GearLessSpeed;
            GearFlatCostReduce = donor.GearFlatCostReduce;
            GearBM = donor.GearBM;
            RegenReduce = donor.RegenReduce;
            NumberOfLeechTargets = donor.NumberOfLeechTargets;
            NumberOfLinks = donor.NumberOfLinks;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    [AddINotifyPropertyChangedInterface]
    public partial class Sustain : SustainState
    {
        /// <summary>
        /// Support slots after the main gem; SetSupportsNumber keeps the count at NumberOfLinks -
        /// 1, and Gems_CollectionChanged hooks each item's PropertyChanged once Init() has
        /// subscribed it.
        /// </summary>
        public BatchingObservableCollection<SupportGem> SupportGems = new BatchingObservableCollection<SupportGem>();
        public SkillGem MainGem = new SkillGem();

        /// <summary>
        /// JsonIgnore keeps these computed results and labels out of Newtonsoft serialization, so
        /// only the inputs are stored.
        /// </summary>
        [JsonIgnore] 
        public double CostPerCast { get; set; }
        [JsonIgnore] 
        public string SustainTime { get; set; }
        [JsonIgnore] 
        public double APS { get; set; }
        [JsonIgnore] 
        public bool IsAttack { get; set; }

        /// <summary>
        /// The wording of these labels follows IsAttack, which SetMainSkillGem copies from the main
        /// gem.
        /// </summary>
        [JsonIgnore]
        public string APSLabel
        {
            get
            {
                if (!IsAttack) return "Casts/sec";
                return "Attacks/sec";
            }
        }
        [JsonIgnore]
        public string RedSpeedLabel
        {
            get
            {
                if (!IsAttack) return "% Reduced Cast Speed";
                return "% Reduced Attack Speed";
            }
        }
        [JsonIgnore]
        public string IncSpeedLabel
        {
            get
            {
                if (!IsAttack) return "% Increased Cast Speed";
                return "% Increased Attack Speed";
            }
        }
        [JsonIgnore]
        public string LessSpeedLabel
        {
            get
            {
                if (!IsAttack) return "% Less Cast Speed";
                return "% Less Attack Speed";
            }
        }
        [JsonIgnore]
        public string MoreSpeedLabel 
        {
            get
            {
                if (!IsAttack) return "% More Cast Speed";
                return "% More Attack Speed";
            }
        }

        /// <summary>
        /// Redeclared with new, so code holding a Sustain reads and writes these while code holding
        /// a SustainState sees the base copies; the two Init methods copy values between the two
        /// sets.
        /// </summary>
        public new int NumberOfLinks { get; set; }
        public new double WeaponBaseAttackSpeed { get; set; }
        public new double GearIncSpeed { get; set; }
        public new double GearMoreSpeed { get; set; }
        public new double GearRedSpeed { get; set; }
        public new double GearLessSpeed { get; set; }
        public new double GearIncCost { get; set; }
        public new double GearRedCost { get; set; }
        public new double GearFlatCostReduce { get; set; }
        public new bool GearBM { get; set; }
        public new double RegenReduce { get; set; }
        public new double NumberOfLeechTargets { get; set; }

        /// <summary>
        /// With the PropertyChanged library, On&lt;Name&gt;Changed methods run after the matching
        /// property changes; gem changes pass true to CalculateSustain and the gear handlers below
        /// pass false.
        /// </summary>
        private void OnMainGemChanged()
        {
            CalculateSustain(true);
        }

        private void OnSupportGemsChanged()
        {
            CalculateSustain(true);
        }
        
        private void OnWeaponBaseAttackSpeedChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearIncSpeedChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearMoreSpeedChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearRedSpeedChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearLessSpeedChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearIncCostChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearRedCostChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearFlatCostReduceChanged()
        {
            CalculateSustain(false);
        }

        private void OnGearBMChanged()
        {
            CalculateSustain(false);
        }

        private void OnRegenReduceChanged()
        {
            CalculateSustain(false);
        }

        private void OnNumberOfLeechTargetsChanged()
        {
            CalculateSustain(false);
        }

        /// <summary>
        /// Resizes the support slots rather than recalculating here; values outside 1 to 12 are
        /// ignored by SetSupportsNumber.
        /// </summary>
        private void OnNumberOfLinksChanged()
        {
            SetSupportsNumber(NumberOfLinks);
        }           

        /// <summary>
        /// Moves the GemChanged subscription from removed items to added ones; an indexer
        /// assignment such as SupportGems[i] = gem in Init(SustainState) reports the old gem in
        /// OldItems and the new one in NewItems, so the replaced gem stops triggering
        /// recalculation. Each item must implement INotifyPropertyChanged or the cast throws.
        /// </summary>
        private void Gems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    ((INotifyPropertyChanged)item).PropertyChanged -= GemChanged;

            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    ((INotifyPropertyChanged)item).PropertyChanged += GemChanged;
            CalculateSustain(true);
        }

        private void GemChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {            
            // && binds tighter than ||, so a Quality change always recalculates while a Level
            // change does so only for levels 1 to 30; a Level of 0 or 31 is ignored, as is any
            // other property.
            if (propertyChangedEventArgs.PropertyName == "Level" && ((Gem)sender).Level > 0 && ((Gem)sender).Level < 31
                || propertyChangedEventArgs.PropertyName == "Quality")
            {
                CalculateSustain(true);
            }
        }

        /// <summary>
        /// Set false by Init(SustainState) while a snapshot is being applied and true again before
        /// its final CalculateSustain.
        /// </summary>
        [JsonIgnore]
        private bool IsInitialized = true;

        /// <summary>
        /// Unhooks the old main gem before replacing it so its later edits no longer recalculate,
        /// then hooks the new one. PseudoSettings on the skill tree take Attack or Spell from
        /// IsAttack and Melee, AOE and Bow from the gem's tags in POEGem.Gems, so the name must be
        /// a key there unless it is None; a None gem leaves PseudoSettings as they were.
        /// </summary>
        public void SetMainSkillGem(SkillGem gem)
        {
            ((INotifyPropertyChanged)MainGem).PropertyChanged -= GemChanged;
            MainGem = gem;
            IsAttack = MainGem.IsAttack;
            if (MainGem.Name != "None")
            {
                App.skilltree.PseudoSettings.Attack = IsAttack;
                App.skilltree.PseudoSettings.Spell = !IsAttack;                
                App.skilltree.PseudoSettings.Melee = POEGem.Gems[MainGem.Name].Tags.Contains("Melee");
                App.skilltree.PseudoSettings.AOE = POEGem.Gems[MainGem.Name].Tags.Contains("AOE");
                App.skilltree.PseudoSettings.Bow = POEGem.Gems[MainGem.Name].Tags.Contains("Bow");
            }
            ((INotifyPropertyChanged)MainGem).PropertyChanged += GemChanged;
            CalculateSustain(true);
        }

        /// <summary>
        /// The argument counts links including the main gem, so the list ends with NOfSuports - 1
        /// slots: 6 with 2 slots adds 3 empty SupportGem entries, 3 with 5 slots drops the last 2,
        /// and 1 empties the list. Values below 1 or above 12 leave it unchanged, and trimming from
        /// the end keeps earlier slots' gems.
        /// </summary>
        public void SetSupportsNumber(int NOfSuports)
        {
            if (NOfSuports < 1 || NOfSuports > 12) return;
            using (SupportGems.BatchUpdate())
            {
                while (SupportGems.Count > NOfSuports - 1)
                {
                    SupportGems.RemoveAt(SupportGems.Count - 1);
                }

                for (var i = SupportGems.Count; i < NOfSuports - 1; i++)
                {
                    SupportGems.Add(new SupportGem());
                }
            }

        }

        /// <summary>
        /// Builds a fresh snapshot of App.skilltree.MainSkillSustain with the main gem at index 0
        /// even when it is None, skipping supports named None; supports only in slots 1 and 3 land
        /// at GemsState indices 1 and 2, and Init(SustainState) later puts them in slots 0 and 1.
        /// </summary>
        public static SustainState Current
        {
            get
            {
                var res = new SustainState();

                res.Init(App.skilltree.MainSkillSustain);
                res.GemsState.Clear();
                res.GemsState.Add(new GemState(App.skilltree.MainSkillSustain.MainGem));
                foreach(var gem in App.skilltree.MainSkillSustain.SupportGems.Where(p=>p.Name!="None"))
                {
                    res.GemsState.Add(new GemState(gem));
                }
                
                return res;
            }
        }

        /// <summary>
        /// Applies a snapshot between BatchBegin and BatchCommit on the sustain panel, with
        /// IsInitialized false until the gems are in place, then recalculates once.
        /// </summary>
        public void Init(SustainState donor)
        {
            IsInitialized = false;
            App.UI.SustainPanelControl.BatchBegin();            
            WeaponBaseAttackSpeed = donor.WeaponBaseAttackSpeed;
            GearIncCost = donor.GearIncCost;
            GearRedCost = donor.GearRedCost;
            GearIncSpeed = donor.GearIncSpeed;
            GearRedSpeed = donor.GearRedSpeed;
            GearMoreSpeed = donor.GearMoreSpeed;
            GearLessSpeed = donor.GearLessSpeed;
            GearFlatCostReduce = donor.GearFlatCostReduce;
            GearBM = donor.GearBM;
            RegenReduce = donor.RegenReduce;
            NumberOfLeechTargets = donor.NumberOfLeechTargets;
            // Assigning NumberOfLinks runs OnNumberOfLinksChanged, which sizes SupportGems before
            // the loop below writes SupportGems[i] for i up to NumberOfLinks - 2.
            NumberOfLinks = donor.NumberOfLinks;

            // The main gem is rebuilt only when the first entry names a gem found in POEGem.Gems;
            // an empty list, None or unknown name gives an empty SkillGem.
            if (donor.GemsState.Count > 0 && donor.GemsState[0].Name!="None" && POEGem.Gems.ContainsKey(donor.GemsState[0].Name))
            {                
                SetMainSkillGem(new SkillGem(POEGem.Gems[donor.GemsState[0].Name], donor.GemsState[0].Level, donor.GemsState[0].Quality));
            }
            else
            {
                SetMainSkillGem(new SkillGem());
            }
            
            App.UI.SustainPanelControl.UpdateGemInSlot(SustainPanel.MainSkillSlot, MainGem);
            App.UI.SustainPanelControl.Show(SustainPanel.MainSkillSlot, false);

            // Snapshot entry i+1 fills support slot i; missing entries or names not in POEGem.Gems
            // become empty slots, so main plus 2 supports with 6 links fills slots 0 and 1 and
            // empties 2 to 4.
            for (var i = 0; i < NumberOfLinks - 1; i++)
            {
                if (i+1 < donor.GemsState.Count && POEGem.Gems.ContainsKey(donor.GemsState[i+1].Name))
                {
                    SupportGems[i] = new SupportGem(POEGem.Gems[donor.GemsState[i+1].Name], donor.GemsState[i+1].Level, donor.GemsState[i+1].Quality);
                }
                else
                {
                    SupportGems[i] = new SupportGem();
                }
                App.UI.SustainPanelControl.UpdateGemInSlot(i, SupportGems[i]);
                App.UI.SustainPanelControl.Show(i, false); 
            }
            IsInitialized = true;
            CalculateSustain(true);
            App.UI.SustainPanelControl.BatchCommit();
        }

        /// <summary>
        /// Hooks SupportGems so added gems get GemChanged, and builds pick lists at level 20,
        /// quality 20, each starting with an empty gem: supports without the Aura or Trigger tag,
        /// and non-support gems whose Color is not W.
        /// </summary>
        public void Init()
        {
            SupportGems.CollectionChanged += Gems_CollectionChanged;
            AllSupportGems = new List<SupportGem>();
            AllSupportGems.Add(new SupportGem());
            AllSkillGems = new List<SkillGem>();
            AllSkillGems.Add(new SkillGem());



            foreach (var supportgem in POEGem.Gems.Values.Where(p => (p.Tags.Contains("Support") && !p.Tags.Contains("Aura") && !p.Tags.Contains("Trigger"))))
            {
                AllSupportGems.Add(new SupportGem(supportgem, 20, 20));
            }
            foreach (var skillgem in POEGem.Gems.Values.Where(p => (!p.Tags.Contains("Support") && p.Color!="W")))
            {
                AllSkillGems.Add(new SkillGem(skillgem, 20, 20));
            }         
        }

        [JsonIgnore]
        public List<SupportGem> AllSupportGems;

        [JsonIgnore]
        public List<SkillGem> AllSkillGems;

        /// <summary>
        /// Sets the Sustain copies of the link and leech defaults, since the base constructor sets
        /// only the hidden SustainState ones.
        /// </summary>
        public Sustain()
        {                                                     
            NumberOfLinks = 6;
            NumberOfLeechTargets = 1;
            Init();
            IsInitialized = true;
        }
    }
}
