/*
 * Bindable UI state: the PropertyChanged Fody attribute makes each setter raise PropertyChanged,
 * and the strings start empty, not null.
 */
using PropertyChanged;

namespace POEMate
{
    [AddINotifyPropertyChangedInterface]
    public class UISwitches
    {
        public bool SupporterPackPurchased { get; set; }
        public string GLErrors { get; set; } = "";
        public string CurrentBuildName { get; set; } = "";
        public bool AssetsUpdateAvailable { get; set; }
        public string CurrentSkillTreeVersion { get; set; } = "";
        public string NewSkillTreeVersion { get; set; } = "";
    }
}
