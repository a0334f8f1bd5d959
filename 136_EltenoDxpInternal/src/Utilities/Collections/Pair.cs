using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// Two values kept together. Pairs with equal components are equal, so a pair can be a
    /// dictionary key.
    /// </summary>
    [System.Serializable]
    internal class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            this.First = first;
            this.Second = second;
        }

        /// <summary>
        /// The first value.
        /// </summary>
        public TFirst First { get; set; }

        /// <summary>
        /// The second value.
        /// </summary>
        public TSecond Second { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<TFirst, TSecond>;
            return other != null
                && EqualityComparer<TFirst>.Default.Equals(this.First, other.First)
                && EqualityComparer<TSecond>.Default.Equals(this.Second, other.Second);
        }

        public override int GetHashCode()
        {
            return (EqualityComparer<TFirst>.Default.GetHashCode(this.First) * 397) ^ EqualityComparer<TSecond>.Default.GetHashCode(this.Second);
        }

        public override string ToString()
        {
            return "(" + this.First + ", " + this.Second + ")";
        }
    }

    /// <summary>
    /// Creates pairs with the component types inferred.
    /// </summary>
    internal static class Pair
    {
        public static Pair<TFirst, TSecond> Create<TFirst, TSecond>(TFirst first, TSecond second)
        {
            return new Pair<TFirst, TSecond>(first, second);
        }
    }
}
