/*
 * Gives each distinct combination of current values across a fixed set of cursors a dense integer:
 * 0 for the first combination seen, then 1, 2 and so on in first-seen order. Combinations are kept
 * in a trie of dictionaries with one level per cursor, and the last level holds the position.
 * Callers move the cursors onto a row and then call GetPosition.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    internal sealed partial class PositionProvider
    {
        private int positionCount;

        /// <summary>
        /// Shared key for every invalid value, so all invalid values at one level count as the same
        /// key.
        /// </summary>
        private static readonly object INVALID = new object();

        private readonly DataValueCursor[] cursors;

        private readonly IDictionary<object, IDictEntry> dictionary = new Dictionary<object, IDictEntry>();

        public PositionProvider(IList<DataValueCursor> cursors)
        {
            // Copies the list into an array, so later changes to the caller's list do not change
            // the trie levels.
            this.cursors = new DataValueCursor[cursors.Count];
            for (int i = 0; i < cursors.Count; i++)
            {
                this.cursors[i] = cursors[i];
            }
        }

        /// <summary>
        /// Example: cursors over Region and Quarter that see (North, Q1), (South, Q1) and (North,
        /// Q1) return 0, 1 and 0.
        /// </summary>
        public int GetPosition()
        {
            IDictionary<object, IDictEntry> currentDict = dictionary;
            IDictEntry result = null;
            int numLevels = cursors.Length;

            foreach (var cursor in cursors)
            {
                numLevels--;
                var value = cursor.CurrentDataValue;
                var key = value.HasValidValue ? value.ValidValue : INVALID;

                if (!currentDict.TryGetValue(key, out result))
                {
                    if (numLevels == 0)
                    {
                        result = new Leaf { Position = positionCount++ };
                        currentDict.Add(key, result);
                    }
                    else
                    {
                        var tmp = new Branch { KeyList = new Dictionary<object, IDictEntry>() };
                        result = tmp;
                        currentDict.Add(key, tmp);
                        currentDict = tmp.KeyList;
                    }
                }
                else
                {
                    if (numLevels != 0)
                    {
                        currentDict = ((Branch)result).KeyList;
                    }
                }
            }

            // With no cursors the loop never runs, so every row gets position 0. Otherwise the
            // final entry is a Leaf, because only the last level stores leaves.
            return result != null ? ((Leaf)result).Position : 0;
        }

        /// <summary>
        /// An entry of the trie: a <see cref="Branch"/> on inner levels, a <see cref="Leaf"/> on
        /// the last one.
        /// </summary>
        private interface IDictEntry
        {
        }

        [DoNotUseOutsideAssembly]
        private struct Branch : IDictEntry
        {
            public IDictionary<object, IDictEntry> KeyList;
        }

        [DoNotUseOutsideAssembly]
        private struct Leaf : IDictEntry
        {
            public int Position;
        }
    }
}
