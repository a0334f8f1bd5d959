/*
 * Keeps runtime property values paired with the generation each starts in, so they can all be
 * disposed, only those starting after a given generation can be disposed, or entries from another
 * collection can be appended. Add appends without sorting.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
    /// <summary>
    /// Class which is in charge of distrubuting the RuntimeProperty values onto their individ generations
    /// </summary>
    [DoNotUseOutsideAssembly]
    class RuntimePropertyValueCollection
    {
        /// <summary>
        /// Values are ordered on firstGeneration as ascending
        /// </summary>
        private List<KeyValuePair<Int32, IRuntimePropertyValueBase>> rtpValues;

        public RuntimePropertyValueCollection()
        {
            rtpValues = new List<KeyValuePair<int, IRuntimePropertyValueBase>>();
        }

        internal void Add(int firstGeneration, IRuntimePropertyValueBase runtimePropertyValue)
        {
            rtpValues.Add(new KeyValuePair<int, IRuntimePropertyValueBase>(firstGeneration, runtimePropertyValue));
        }

        internal void DisposeAllRuntimePropertyValues()
        {
            foreach (KeyValuePair<int, IRuntimePropertyValueBase> propertyValue in rtpValues)
            {
                propertyValue.Value.Dispose();
            }
            // Cleared after the loop so the collection no longer holds values that have just been
            // disposed.
            rtpValues.Clear();
        }

        /// <summary>
        /// Only keys strictly greater than generation are disposed. For example, with generation 5
        /// and keys 3, 5 and 7, only 7 is disposed and 3 and 5 are kept.
        /// </summary>
        internal void DisposeAllRuntimePropertyValuesWithALargerFirstGeneration(int generation)
        {
            // Survivors go into a new list because the foreach cannot remove items from the list
            // it is iterating.
            List<KeyValuePair<int, IRuntimePropertyValueBase>> newList = new List<KeyValuePair<int, IRuntimePropertyValueBase>>();
            foreach (KeyValuePair<int, IRuntimePropertyValueBase> propertyValue in rtpValues)
            {
                if (propertyValue.Key > generation)
                {
                    propertyValue.Value.Dispose();
                }
                else
                {
                    newList.Add(propertyValue);
                }
            }
            rtpValues = newList;
        }

        internal void MergeFrom(RuntimePropertyValueCollection documentGenerationMembers)
        {
            // The other collection keeps its own entries, so afterwards both hold references to
            // the same value objects.
            rtpValues.AddRange(documentGenerationMembers.rtpValues);
        }
    }
}
