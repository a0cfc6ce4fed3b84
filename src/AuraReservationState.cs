/*
 * Holds plain snapshots of reservation settings. AuraState copies one Aura's user-set values, and
 * AuraReservationState gathers snapshots of the active auras plus the three global modifiers.
 * AuraReservation.Init(AuraReservationState) later applies them back, matching auras by name.
 */
using System.Collections.Generic;
using System.Linq;

namespace POEMate
{
    public class AuraState
    {
        public string Name { get; set; }
        public bool PrismGuardian { get; set; }
        public bool VictarioInfluence { get; set; }
        public int EmpowerLevel { get; set; }
        public int BloodMagicLevel { get; set; }
        public int EnlightenLevel { get; set; }
        public bool Active { get; set; }
        public int Level { get; set; }
        public int GemItemIndex { get; set; }
        public int NumberOfCurses { get; set; }
        public double ReserveModified { get; set; }
        public AuraState()
        {

        }
        /// <summary>
        /// A null donor leaves every property at its default, with Name null.
        /// </summary>
        public AuraState(Aura donor)
        {
            if (donor == null)
                return;
            Name = donor.Name;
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
    }

    public class AuraReservationState
    {
        public List<AuraState> AuraStates { get; set; }
        public double GlobalReserveReduce { get; set; }
        public double GlobalAuraEffectIncrease { get; set; }
        public double GlobalReserveIncrease { get; set; }
        /// <summary>
        /// Starts with an empty list so AuraStates is not null after construction.
        /// </summary>
        public AuraReservationState()
        {
            AuraStates = new List<AuraState>();
        }
        /// <summary>
        /// Only active auras are stored. Restoring therefore deactivates every aura first, so that
        /// omitted ones end up inactive. A null donor yields an empty snapshot with zero globals.
        /// </summary>
        public AuraReservationState(AuraReservation donor)
        {
            AuraStates = new List<AuraState>();
            if (donor == null)
                return;
            foreach (Aura aura in donor.Auras.Where(p => p.Active))
            {
                AuraStates.Add(new AuraState(aura));
            }
            GlobalReserveReduce = donor.GlobalReserveReduce;
            GlobalReserveIncrease = donor.GlobalReserveIncrease;
            GlobalAuraEffectIncrease = donor.GlobalAuraEffectIncrease;
        }
    }

}
