/*
 * Wraps a tuple so it can act as a hash key, with two equality rules. Each wrapper stores a clone
 * of the tuple it receives. SimpleHashableTuple compares and hashes by its long key alone;
 * ComplexHashableTuple compares the chosen fields through its comparator map and folds their
 * hashes together. A simple and a complex wrapper never compare equal.
 */
using DraraNor.SB;

namespace DraraNor.LiveView.API
{
    abstract class HashableTuple
    {

        protected Tuple TheTuple { get; set; }

        public HashableTuple(Tuple t)
        {
            TheTuple = (Tuple)t.Clone();
        }

        public abstract override bool Equals(object obj);

        public abstract override int GetHashCode();

    }

    class SimpleHashableTuple : HashableTuple
    {

        private readonly long key;

        public SimpleHashableTuple(long k, Tuple t) : base(t)
        {
            key = k;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SimpleHashableTuple))
            {
                return false;
            }
            else
            {
                SimpleHashableTuple hash = (SimpleHashableTuple)obj;
                // Tuple contents are ignored: wrappers with key 7 are equal even when their tuples
                // differ.
                return hash.key == key;
            }
        }

        public override int GetHashCode()
        {
            return key.GetHashCode();
        }

    }

    class ComplexHashableTuple : HashableTuple
    {

        private readonly System.Collections.Generic.IDictionary<Schema.Field, TupleFieldComparator> comparators;

        public ComplexHashableTuple(System.Collections.Generic.IDictionary<Schema.Field, TupleFieldComparator> comps, Tuple t) : base(t)
        {
            comparators = comps;
        }

        public override bool Equals(object obj)
        {

            if (obj == null || !(obj is ComplexHashableTuple))
            {
                return false;
            }

            ComplexHashableTuple other = (ComplexHashableTuple)obj;

            foreach (System.Collections.Generic.KeyValuePair<Schema.Field, TupleFieldComparator> kvp in comparators)
            {
                // Only this instance's comparators are consulted; with an empty map any two
                // complex wrappers are equal.
                if (!kvp.Value.Equals(kvp.Key, TheTuple, other.TheTuple))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (System.Collections.Generic.KeyValuePair<Schema.Field, TupleFieldComparator> kvp in comparators)
            {
                // Folds in enumeration order: field hashes 3 then 5 give (0*31+3)*31+5 = 98;
                // overflow wraps in unchecked context.
                hash *= 31;
                hash += kvp.Value.GetHashCode(kvp.Key, TheTuple);
            }
            return hash;
        }
    }
}
