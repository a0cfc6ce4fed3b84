namespace POEMate
{
    public partial class Sustain
    {
        public void CalculateSustain(bool gemsChanged)
        {
        }
    }
}
