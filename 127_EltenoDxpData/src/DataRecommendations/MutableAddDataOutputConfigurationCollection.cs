/*
 * Holds the ordered list of mutable output configurations for an add-data setup and can turn it
 * into an immutable collection. The collection owns its items: both Remove overloads and the
 * collection's own Dispose dispose them, while Insert, Add and Move only change their positions.
 * CreateImmutableClone walks the list in order, so the immutable collection keeps the same
 * ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class MutableAddDataOutputConfigurationCollection : IEnumerable<MutableAddDataOutputConfiguration>, IDisposable
    {
        /// <summary>
        /// Builds the immutable counterpart by asking every element, in list order, for its own
        /// immutable clone.
        /// </summary>
        public AddDataOutputConfigurationCollection CreateImmutableClone()
        {
            List<AddDataOutputConfiguration> clone = new List<AddDataOutputConfiguration>();
            foreach (MutableAddDataOutputConfiguration config in outputConfigurations)
            {
                clone.Add(config.CreateImmutableClone());
            }
            return new AddDataOutputConfigurationCollection(clone);
        }

        public int Count => outputConfigurations.Count;

        public void Insert(int index, MutableAddDataOutputConfiguration item)
        {
            outputConfigurations.Insert(index, item);
        }

        public void Remove(int index)
        {
            // The item is reached through the index before removal; an out-of-range index throws
            // from the list indexer before anything is disposed.
            outputConfigurations[index].Dispose();
            outputConfigurations.RemoveAt(index);
        }

        public void Remove(MutableAddDataOutputConfiguration outputConf)
        {
            // The result of the list removal is not checked, so the passed configuration is
            // disposed whether or not it was in the list.
            outputConfigurations.Remove(outputConf);
            outputConf.Dispose();
        }

        public void Move(int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex)
            {
                return;
            }
            // Removal happens before insertion, so toIndex counts positions in the shortened list;
            // for example, moving 0 to 2 in [A,B,C] gives [B,C,A], and moving 2 to 0 gives
            // [C,A,B].
            MutableAddDataOutputConfiguration dataFunctionOutputConf =  outputConfigurations[fromIndex];
            outputConfigurations.RemoveAt(fromIndex);
            outputConfigurations.Insert(toIndex, dataFunctionOutputConf);
        }

        public void Add(MutableAddDataOutputConfiguration item)
        {
            outputConfigurations.Add(item);
        }

        public MutableAddDataOutputConfiguration this[int index] => outputConfigurations[index];

        public void Dispose()
        {
            // Disposes every held configuration in order, but the list itself is not cleared.
            foreach (var item in outputConfigurations)
            {
                item.Dispose();
            }
        }

        public IEnumerator<MutableAddDataOutputConfiguration> GetEnumerator()
        {
            return outputConfigurations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly List<MutableAddDataOutputConfiguration> outputConfigurations = new List<MutableAddDataOutputConfiguration>();
    }
}
