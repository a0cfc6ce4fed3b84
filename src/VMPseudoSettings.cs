/*
 * Turns a set of boolean filter flags into a PseudoSettings object and back, and asks the skill
 * tree to recompute its totals whenever one flag changes. Reading Settings rebuilds the shared
 * settings instance from the current flags. Assigning Settings unpacks its enum masks into the
 * booleans while SettingBits is raised, so the per-property change handlers skip the
 * recomputation. The PropertyChanged library weaves the auto-property setters so that each change
 * raises PropertyChanged for that property and for Settings, and calls the matching On...Changed
 * method, which funnels into BuildSettings.
 */
using System.ComponentModel;
using PropertyChanged;

#nullable enable
namespace POEMate
{
    public class VMPseudoSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// True only while the Settings setter is copying flags into the boolean properties.
        /// BuildSettings checks it so that unpacking one settings object does not cause one
        /// recalculation per flag. It is cleared at the end of that setter.
        /// </summary>
        private bool SettingBits;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every flag carries AlsoNotifyFor, so changing it also tells bindings that Settings
        /// changed, and they re-read the rebuilt object.
        /// </summary>
        [AlsoNotifyFor(nameof(Settings))]
        public bool Attack { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Spell { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool AOE { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Melee { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Projectile { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Totem { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Minion { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Trap { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Mine { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Brand { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool OneHanded { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool TwoHanded { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool DualWielding { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Shield { get; set; }

        /// <summary>
        /// These weapon kinds map one-to-one onto WeaponType bits in both the Settings getter and
        /// setter.
        /// </summary>
        [AlsoNotifyFor(nameof(Settings))]
        public bool Wand { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Staff { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Dagger { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Claw { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Sword { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Axe { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Mace { get; set; }
        [AlsoNotifyFor(nameof(Settings))]
        public bool Bow { get; set; }

        /// <summary>
        /// Single instance handed out by the Settings getter and mutated in place on every read.
        /// Only the Settings setter replaces it.
        /// </summary>
        private PseudoSettings settings = new PseudoSettings();

        /// <summary>
        /// DependsOn lists every flag property, so a change to any of them is also reported as a
        /// change to Settings.
        /// </summary>
        [DependsOn("Wand", "Staff", "Dagger", "Claw", "Sword", "Axe", "Mace", "Bow", "Attack", "Spell", "Melee", "AOE", "Projectile", "Minion",
        "Totem", "Trap", "Mine", "Brand", "OneHanded", "TwoHanded", "DualWielding", "Shield" )]

        public PseudoSettings Settings
        {
            get 
            {
                // Every read starts from a blank state: WeaponType goes back to Any and both
                // nullable groups go to null. This keeps flags cleared since the last read from
                // lingering in the shared instance.
                settings.WeaponType = WeaponType.Any;
                settings.attackType = null;
                settings.weaponComposition = null;

                // Weapon bits are ORed onto Any. For example, with Dagger and Bow set the result
                // is Any | Dagger | Bow.
                if (Dagger) settings.WeaponType = settings.WeaponType | WeaponType.Dagger;
                if (Claw) settings.WeaponType = settings.WeaponType | WeaponType.Claw;
                if (Wand) settings.WeaponType = settings.WeaponType | WeaponType.Wand;
                if (Staff) settings.WeaponType = settings.WeaponType | WeaponType.Staff;
                if (Bow) settings.WeaponType = settings.WeaponType | WeaponType.Bow;
                if (Axe) settings.WeaponType = settings.WeaponType | WeaponType.Axe;
                if (Sword) settings.WeaponType = settings.WeaponType | WeaponType.Sword;
                if (Mace) settings.WeaponType = settings.WeaponType | WeaponType.Mace;

                // GetValueOrDefault turns a still-null attackType into the enum's zero value
                // before ORing, so the first set flag starts the mask. With Attack and Melee set
                // the result is Attack | Melee; with none set, attackType stays null.
                if (Attack) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Attack;
                if (Spell) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Spell;
                if (Melee) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Melee;
                if (AOE) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.AOE;
                if (Projectile) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Proj;
                if (Minion) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Minion;
                if (Totem) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Totem;
                if (Trap) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Trap;
                if (Mine) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Mine;
                if (Brand) settings.attackType = settings.attackType.GetValueOrDefault() | AttackType.Brand;

                // weaponComposition follows the same pattern: it stays null unless at least one of
                // the four composition flags is set.
                if (OneHanded) settings.weaponComposition = settings.weaponComposition.GetValueOrDefault() | WeaponComposition.OneHanded;
                if (TwoHanded) settings.weaponComposition = settings.weaponComposition.GetValueOrDefault() | WeaponComposition.TwoHanded;
                if (DualWielding) settings.weaponComposition = settings.weaponComposition.GetValueOrDefault() | WeaponComposition.DualWielding;
                if (Shield) settings.weaponComposition = settings.weaponComposition.GetValueOrDefault() | WeaponComposition.Shield;

                return settings;
            }
            set
            {
                // Returning on an equal value avoids raising notifications and rewriting every
                // flag for a no-op assignment.
                if (Equals(settings, value)) return;

                // Raised before any flag is written, because each flag assignment below runs its
                // On...Changed handler, and that handler would otherwise call BuildSettings once
                // per flag.
                SettingBits = true;

                settings = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Settings)));

                // HasFlag tests each weapon bit of the incoming WeaponType. A bit that is not set
                // turns its flag off, so the booleans mirror the new object rather than keeping
                // old values.
                Wand = settings.WeaponType.HasFlag(WeaponType.Wand);
                Staff = settings.WeaponType.HasFlag(WeaponType.Staff);
                Dagger = settings.WeaponType.HasFlag(WeaponType.Dagger);
                Claw = settings.WeaponType.HasFlag(WeaponType.Claw);
                Sword = settings.WeaponType.HasFlag(WeaponType.Sword);
                Axe = settings.WeaponType.HasFlag(WeaponType.Axe);
                Mace = settings.WeaponType.HasFlag(WeaponType.Mace);
                Bow = settings.WeaponType.HasFlag(WeaponType.Bow);

                // A null attackType means no attack filter, so every attack flag is cleared
                // instead of being left at its previous value.
                if (settings.attackType != null) Attack = settings.attackType.Value.HasFlag(AttackType.Attack); else Attack = false;
                if (settings.attackType != null) Spell = settings.attackType.Value.HasFlag(AttackType.Spell); else Spell = false;
                if (settings.attackType != null) Melee = settings.attackType.Value.HasFlag(AttackType.Melee); else Melee = false;
                if (settings.attackType != null) AOE = settings.attackType.Value.HasFlag(AttackType.AOE); else AOE = false;
                if (settings.attackType != null) Projectile = settings.attackType.Value.HasFlag(AttackType.Proj); else Projectile = false;
                if (settings.attackType != null) Minion = settings.attackType.Value.HasFlag(AttackType.Minion); else Minion = false;
                if (settings.attackType != null) Totem = settings.attackType.Value.HasFlag(AttackType.Totem); else Totem = false;
                if (settings.attackType != null) Trap = settings.attackType.Value.HasFlag(AttackType.Trap); else Trap = false;
                if (settings.attackType != null) Mine = settings.attackType.Value.HasFlag(AttackType.Mine); else Mine = false;
                if (settings.attackType != null) Brand = settings.attackType.Value.HasFlag(AttackType.Brand); else Brand = false;

                // Composition flags follow the same rule: a null weaponComposition clears all
                // four.
                if (settings.weaponComposition != null) OneHanded = settings.weaponComposition.Value.HasFlag(WeaponComposition.OneHanded); else OneHanded = false;
                if (settings.weaponComposition != null) TwoHanded = settings.weaponComposition.Value.HasFlag(WeaponComposition.TwoHanded); else TwoHanded = false;
                if (settings.weaponComposition != null) DualWielding = settings.weaponComposition.Value.HasFlag(WeaponComposition.DualWielding); else DualWielding = false;
                if (settings.weaponComposition != null) Shield = settings.weaponComposition.Value.HasFlag(WeaponComposition.Shield); else Shield = false;

                // From here on, a single flag toggled on its own triggers a stat recalculation
                // again.
                SettingBits = false;
            }
        }

        /// <summary>
        /// Each On&lt;Property&gt;Changed handler is called by the woven setter after that
        /// property's value changes. Every handler in this class delegates to BuildSettings.
        /// </summary>
        public void OnAttackChanged()
        {
            BuildSettings();
        }
        public void OnSpellChanged()
        {
            BuildSettings();
        }
        public void OnAOEChanged()
        {
            BuildSettings();
        }
        public void OnMeleeChanged()
        {
            BuildSettings();
        }
        public void OnProjectileChanged()
        {
            BuildSettings();
        }
        public void OnTotemChanged()
        {
            BuildSettings();
        }
        public void OnMinionChanged()
        {
            BuildSettings();
        }
        public void OnTrapChanged()
        {
            BuildSettings();
        }
        public void OnMineChanged()
        {
            BuildSettings();
        }
        public void OnBrandChanged()
        {
            BuildSettings();
        }
        public void OnOneHandedChanged()
        {
            BuildSettings();
        }
        public void OnTwoHandedChanged()
        {
            BuildSettings();
        }
        public void OnDualWieldingChanged()
        {
            BuildSettings();
        }
        public void OnShieldChanged()
        {
            BuildSettings();
        }

        public void OnWandChanged()
        {
            BuildSettings();
        }
        public void OnStaffChanged()
        {
            BuildSettings();
        }
        public void OnDaggerChanged()
        {
            BuildSettings();
        }
        public void OnClawChanged()
        {
            BuildSettings();
        }
        public void OnSwordChanged()
        {
            BuildSettings();
        }
        public void OnAxeChanged()
        {
            BuildSettings();
        }
        public void OnMaceChanged()
        {
            BuildSettings();
        }
        public void OnBowChanged()
        {
            BuildSettings();
        }
        /// <summary>
        /// Recomputes the skill tree's stat totals after a single flag changes. It does nothing
        /// while the Settings setter is unpacking a new object, which holds SettingBits true for
        /// that span.
        /// </summary>
        public void BuildSettings()
        {
            if (SettingBits) return;

            App.skilltree.BuildStatsTotals(true);
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name. The null-conditional call makes it a
        /// no-op when nothing is subscribed. The Settings setter calls it directly to announce the
        /// replaced object.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
