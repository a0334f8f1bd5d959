using System;
using System.Collections;

namespace DraraNor.SB
{
    /// <summary>
    /// Compares one field of two tuples and hashes that field of a tuple, so tuples can be
    /// matched by their key fields alone. Null equals null; lists compare element by element.
    /// </summary>
    public class TupleFieldComparator
    {
        /// <summary>
        /// True when the field holds the same value in both tuples.
        /// </summary>
        public bool Equals(Schema.Field field, Tuple a, Tuple b)
        {
            bool aNull = a.IsNull(field);
            bool bNull = b.IsNull(field);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ValuesEqual(a.GetField(field), b.GetField(field));
        }

        /// <summary>
        /// Hash of the field's value in the tuple; equal values give equal hashes.
        /// </summary>
        public int GetHashCode(Schema.Field field, Tuple t)
        {
            if (t.IsNull(field))
            {
                return 0;
            }
            return ValueHash(t.GetField(field));
        }

        private static bool ValuesEqual(object x, object y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            IList lx = x as IList;
            IList ly = y as IList;
            if (lx != null && ly != null)
            {
                if (lx.Count != ly.Count)
                {
                    return false;
                }
                for (int i = 0; i < lx.Count; i++)
                {
                    if (!ValuesEqual(lx[i], ly[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return x.Equals(y);
        }

        private static int ValueHash(object x)
        {
            if (x == null)
            {
                return 0;
            }
            IList l = x as IList;
            if (l != null)
            {
                int hash = 1;
                foreach (object o in l)
                {
                    hash = unchecked(hash * 31 + ValueHash(o));
                }
                return hash;
            }
            return x.GetHashCode();
        }
    }
}
