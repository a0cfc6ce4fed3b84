/*
 * Two sums are equal when both Text and Value match, and the hash combines those same fields.
 */
namespace POEMate
{
    public partial class AttributeSum
    {
        public bool Equals(AttributeSum other)
        {
            return other != null && Text == other.Text && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return (Text ?? "").GetHashCode() ^ Value.GetHashCode();
        }
    }
}
