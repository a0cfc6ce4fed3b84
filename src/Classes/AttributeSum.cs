/*
 * Holds one attribute entry (text, numeric value, type and a pinned flag) and two equality
 * comparers for hashed collections. One combines text and value for hashing; the other looks at
 * text alone, so entries with the same text but different values count as duplicates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace POEMate
{
    public partial class AttributeSum : IEquatable<AttributeSum>
    {
        public override bool Equals(object obj)
        {
            // Anything that is not an AttributeSum reaches the typed overload as null.
            return this.Equals(obj as AttributeSum);
        }

        public AttributeSum(string Text, double Value, string Type) { 
            this.Text = Text;
            this.Value = Value;
            this.Type = Type;
            Pinned = false;
        }

        public string Text { get; set; }
        public double Value { get; set; }
        public bool Pinned { get; set; }
        public string Type { get; set; }
    }

    public class AtributeSumComparer : IEqualityComparer<AttributeSum>
    {
        public bool Equals(AttributeSum x, AttributeSum y)
        {
            // Delegates to the instance's own equality, so x must not be null.
            return x.Equals(y);
        }
        public int GetHashCode(AttributeSum obj)
        {
            // Adds the value to the text hash and truncates, e.g. hash 10 plus value 2.7 gives 12.
            return (int)(obj.Text.GetHashCode() + obj.Value);
        }
    }

    public class AtributeSumTextComparer : IEqualityComparer<AttributeSum>
    {
        public bool Equals(AttributeSum x, AttributeSum y)
        {
            // Only Text is compared, so "+5 Life" at 5 and at 10 match.
            return x.Text.Equals(y.Text);
        }
        public int GetHashCode(AttributeSum obj)
        {
            return obj.Text.GetHashCode();
        }
    }
}
