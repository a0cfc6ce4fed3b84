namespace POEMate
{
    public static partial class JewelManager
    {
        public static void UpdateJeweledNode(SkillNode jewelNode)
        {
        }
    }
}
