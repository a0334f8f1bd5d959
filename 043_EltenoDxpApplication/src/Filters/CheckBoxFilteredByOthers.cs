/*
 * Holds a check box filter's state as narrowed by other filters: a flag for whether empty values
 * remain, and the set of values still included. Both are fixed in the constructor and only read
 * back through properties.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// Holds the values of a check box filter that remain included when filtered by other filters.
    /// </summary>
    [Elteno.Dxp.Framework.DocumentModel.Immutable]
    internal class CheckBoxFilteredByOthers
    {
        private readonly bool hasEmptyValues;

        private readonly Elteno.Dxp.Framework.ImmutableCollections.ImmutableSet<object> includedValues;

        /// <summary>
        /// Stores the given set as it is, with no null check, so passing null makes IncludedValues
        /// return null.
        /// </summary>
        public CheckBoxFilteredByOthers(Boolean hasEmptyValues, Elteno.Dxp.Framework.ImmutableCollections.ImmutableSet<object> includedValues)
        {
            this.hasEmptyValues = hasEmptyValues;
            this.includedValues = includedValues;
        }

        public Boolean HasEmptyValues
        {
            get
            {
                return hasEmptyValues;
            }
        }

        public Elteno.Dxp.Framework.ImmutableCollections.ImmutableSet<object> IncludedValues
        {
            get
            {
                return includedValues;
            }
        }
    }
}
