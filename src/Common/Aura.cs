/*
 * Holds one aura's bindable state for a Xamarin.Forms view: whether it is active, its level, its
 * support levels, the unique item worn with it, and the colours, icons and texts derived from
 * these. PropertyChanged.Fody adds change notification and calls the On…Changed methods when their
 * properties change. Setting Active or GemItemIndex therefore sets other fields as a side effect.
 * Level fills FlatReserve from a lookup table for Clarity and Vitality only. The two commands
 * toggle activation, update the auras panel, and expand one active aura's gem details at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PropertyChanged;
using Xamarin.Forms;

namespace POEMate
{
    [AddINotifyPropertyChangedInterface]
    public class Aura
    {
        public Aura()
        {
            GemItems = new List<string> { "Prism Guardian", "Victario's Influence", "Essence Worm" };
            NumberOfCurses = 1;
        }

        public void Reset()
        {
            // Active is set to false after these lines, so if it was true OnActiveChanged also
            // zeroes the support levels and GemItemIndex a second time.
            PrismGuardian = VictarioInfluence = EssenceWorm = false;
            EmpowerLevel = BloodMagicLevel = EnlightenLevel = 0;
            GemItemIndex = 0;
            Active = false;
            // Writes the backing field directly, so the Level setter is skipped and FlatReserve
            // keeps its old value.
            level = 20;
            NumberOfCurses = 1;
        }

        public void Init(AuraState donor)
        {
            if (donor == null) 
                return;
            // GemItemIndex is copied after the item flags; if the index changes,
            // OnGemItemIndexChanged replaces those flags with the ones the index selects.
            PrismGuardian = donor.PrismGuardian;
            VictarioInfluence = donor.VictarioInfluence;
            EmpowerLevel = donor.EmpowerLevel;
            EnlightenLevel = donor.EnlightenLevel;
            BloodMagicLevel = donor.BloodMagicLevel;
            // The support levels are already copied at this point, so a donor that turns Active
            // from true to false leaves them at zero.
            Active = donor.Active;
            // Goes through the setter, so Clarity and Vitality also get FlatReserve from their
            // table, but only when the level differs.
            Level = donor.Level;
            ReserveModified = donor.ReserveModified;
            GemItemIndex = donor.GemItemIndex;
            NumberOfCurses = donor.NumberOfCurses;
        }

        public void Init(Aura donor)
        {
            if (donor == null)
                return;
            PrismGuardian = donor.PrismGuardian;
            VictarioInfluence = donor.VictarioInfluence;
            EmpowerLevel = donor.EmpowerLevel;
            EnlightenLevel = donor.EnlightenLevel;
            BloodMagicLevel = donor.BloodMagicLevel;
            Active = donor.Active;
            Level = donor.Level;
            ReserveModified = donor.ReserveModified;
            GemItemIndex = donor.GemItemIndex;
            NumberOfCurses = donor.NumberOfCurses;
        }

        public string Name { get; set; }
        public double ReserveModified { get; set; }
        public int NumberOfCurses { get; set; }
        public int PercentageReserve { get; set; }
        public bool PrismGuardian { get; set; }
        public bool VictarioInfluence { get; set; }
        public bool EssenceWorm { get; set; }
        public bool GemDetailsExpanded { get; set; }
        public int EmpowerLevel { get; set; }
        public int BloodMagicLevel { get; set; }
        public int EnlightenLevel { get; set; }
        public List<string> GemItems { get; set; }

        public int GemItemIndex { get; set; }
        /// <summary>
        /// Called by the woven GemItemIndex setter. Every flag is cleared first, so at most one is
        /// true afterwards; index 0 or any value outside 1 to 3 leaves all three false.
        /// </summary>
        public void OnGemItemIndexChanged()
        {
            PrismGuardian = false;
            VictarioInfluence = false;
            EssenceWorm = false;

            switch (GemItemIndex)
            {
                case 1:
                    PrismGuardian = true;
                    break;
                case 2:
                    VictarioInfluence = true;
                    break;
                case 3:
                    EssenceWorm = true;
                    break;
            }
        }

        /// <summary>
        /// Deactivating clears every support level and sets GemItemIndex to 0, which in turn clears
        /// the item flags through OnGemItemIndexChanged.
        /// </summary>
        public void OnActiveChanged()
        {
            if (!Active)
            {
                EmpowerLevel = 0;
                EnlightenLevel = 0;
                BloodMagicLevel = 0;
                GemItemIndex = 0;
            }
        }

        /// <summary>
        /// Indexed directly by gem level, with entry 0 standing for level 0; the Level setter
        /// clamps the index to 30.
        /// </summary>
        private static readonly int[] ClarityLevels = new[]
        {
            0,

            //level 1 - 30
            34, 48, 61, 76, 89, 102, 115, 129, 141, 154, 166, 178, 190, 
            203, 214, 227, 239, 251, 265, 279, 293, 303, 313, 323, 333,
            343, 353, 363, 373, 383
        };

        private static readonly int[] VitalityLevels = new[]
        {
            0,

            //Levels 1 - 30
            28, 40, 51, 63, 74, 85, 96, 108, 118, 128, 136, 148, 158, 169, 178, 189, 199, 
            209, 221, 233, 244, 253, 261, 269, 278, 286, 294, 303, 311, 319
        };

        public bool IsBloodMagicEnabled { get; set; }
        public bool Active { get; set; }
        public int level { get; set; }
        public bool IsAura { get; set; }
        public double LocalReserveReduce
        {
            // When both items are set, VictarioInfluence takes precedence and the result is 30,
            // not 25.
            get
            {
                if (VictarioInfluence)
                    return 30;
                if (PrismGuardian)
                    return 25;
                return 0;
            }
        }

        public int Level
        {
            get => level;
            set
            {
                // Returns early when the value is unchanged, so setting the same level never
                // refreshes FlatReserve.
                if (Level == value)
                    return;

                level = value;
                if (Name == "Clarity")
                    FlatReserve = ClarityLevels[value > 30 ? 30 : value];
                if (Name == "Vitality")
                    FlatReserve = VitalityLevels[value > 30 ? 30 : value];
            }
        }

        public string Reserve
        {
            get
            {
                // A non-zero FlatReserve shows ReserveModified as a plain number, otherwise as a
                // percentage: for example 35 becomes "35%".
                return FlatReserve != 0
                    ? $"{ReserveModified}"
                    : $"{ReserveModified}%";
            }
        }
            
        public bool LevelVisible => true;
        public bool CursesVisible => Name == "Blasphemy" ? true : false;
        public bool GemDetailsVisible
        {
            get
            {
                return UniqueItem ? false : true;
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return Active ? Color.FromHex("#20786A") : Color.FromHex("#232D34");
            }
        }

        public Color TextColor
        {
            get
            {
                return Active ? Color.FromHex("#EAEAEA") : Color.FromHex("#939496");
            }
        }

        public Color ReserveColor
        {
            get
            {
                // Blood magic, Prism Guardian, any Blood Magic support level or the Midnight
                // Bargain name selects the first colour pair, and Active picks within the pair.
                if(IsBloodMagicEnabled || PrismGuardian || BloodMagicLevel > 0 || Name == "Midnight Bargain")
                    return Color.FromHex(Active ? "#7F0000" : "#B7485A");

                return Color.FromHex(Active ? "#2306BA" : "#48A5C2"); ;
            }
        }

        public Color SelectedGemReserveColor
        {
            get
            {
                if (IsBloodMagicEnabled || PrismGuardian || BloodMagicLevel > 0 || Name == "Midnight Bargain")
                    return Color.FromHex("#B7485A");

                return Color.FromHex("#48A5C2"); ;
            }
        }

        public string Icon
        {
            get
            {
                // Spaces become underscores, so "Midnight Bargain" gives
                // "Aura_Midnight_Bargain.png".
                return $"Aura_{Name.Replace(" ", "_")}.png";
            }
        }

        public string UpDownArrowIcon
        {
            get
            {
                return GemDetailsExpanded ? $"minus.png" : $"plus.png";
            }
        }

        public Color SelectedGemTextColor
        {
            get
            {
                return GemDetailsExpanded ? Color.FromHex("#EAEAEA") : Color.FromHex("#939496");
            }
        }

        public Color SelectedGemBackgroundColor
        {
            get
            {
                return GemDetailsExpanded ? Color.FromHex("#353F46") : Color.FromHex("#232D34");
            }
        }

        /// <summary>
        /// These are fields, not properties, so PropertyChanged.Fody raises no notification when
        /// they change.
        /// </summary>
        public bool UniqueItem;
        public int FlatReserve;

        public System.Windows.Input.ICommand GemDetailExpandCommand
        {
            get
            {
                // The command is built on first access and cached, so bindings keep receiving the
                // same instance.
                return _gemDetailExpandCommand ?? (
                    _gemDetailExpandCommand = new Command(async () =>
                    {
                        if (!GemDetailsVisible)
                            return;

                        // The current state is saved before the loop because that loop may
                        // collapse this aura too; an expanded aura ends up collapsed, and a
                        // collapsed one becomes the only expanded active aura.
                        bool temp = GemDetailsExpanded;

                        foreach (Aura skill in App.skilltree.Auras.Auras.Where(p => p.Active))
                        {
                            skill.GemDetailsExpanded = false;
                        }
                        GemDetailsExpanded = !temp;
                    }));
            }
        }

        public System.Windows.Input.ICommand OnTapCommand
        {
            get
            {
                return _onTapCommand ?? (
                    _onTapCommand = new Command(async () =>
                    {
                        // Toggling Active runs OnActiveChanged before the panel update, so a
                        // deactivated aura already has its supports cleared when it is removed by
                        // Name.
                        Active = !Active;

                        if (Active)
                            App.UI.AurasPanelControl.AddAura(Name);
                        else
                            App.UI.AurasPanelControl.RemoveAura(Name);
                    }));
            }
        }

        private Command _gemDetailExpandCommand;
        private Command _onTapCommand;
    }
}
