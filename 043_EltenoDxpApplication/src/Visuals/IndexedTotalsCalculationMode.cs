using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Extension of the general indexed property concept to work with per axis specific totals calculation modes
    /// </summary>
    [ApiVersion("7.11.0")]
    [Facade]
    public class IndexedTotalsCalculationMode
    {
        /// <summary>
        /// Every read and write goes through this undoable dictionary. For continuous axes the mode
        /// is kept under a separate key, so RootValue here covers only the categorical case.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, CrossTableTotals.CalculationMode> totalsCalculations;

        internal IndexedTotalsCalculationMode(
            UndoableDictionary<CategoryKey, CrossTableTotals.CalculationMode> totalsCalculations)
        {
            this.totalsCalculations = totalsCalculations;
        }

        ///<summary>
        /// Gets or sets the <see cref="CrossTableTotals.CalculationMode"/> with meaning that there are no categories 
        /// specified when the <see cref="Axis"/> is categorical. For continuous <see cref="Axis">Axes</see>, the calculation mode is stored under a separate key,
        /// see the <see cref="Elteno.Dxp.Application.Visuals.Components.IContinuousAxis"/> interface
        /// </summary>
        ///<exception cref="InvalidOperationException">If the dictionary is empty</exception>
        public CrossTableTotals.CalculationMode RootValue
        {
            // Throws InvalidOperationException when the dictionary is empty, so callers that may
            // run before it is filled should check Contains first.
            [ApiVersion("7.11.0")]get { return IndexedProperty<CrossTableTotals.CalculationMode>.GetRootValue(totalsCalculations); }
            // Unlike the other indexed facades, the setters here do not validate the enum value,
            // so any CalculationMode value reaches the dictionary as given.
            [ApiVersion("7.11.0")]set { IndexedProperty<CrossTableTotals.CalculationMode>.SetRootValue(value, totalsCalculations); }
        }

        /// <summary>
        /// Gets or sets a <see cref="CrossTableTotals.CalculationMode"/> from an array of keys. An element in the array is <c>null</c> to 
        /// indicate the wildcard case. Hence passing an empty array is equivalent to reading or writing the <see cref="RootValue"/> property.
        /// </summary>
        /// <param name="keys">An array with a key for each category dimension.</param>
        public CrossTableTotals.CalculationMode this[params object[] keys]
        {
            // An empty keys array reads or writes the same entry as RootValue, and a null element
            // acts as a wildcard for that category dimension.
            [ApiVersion("7.11.0")]get { return IndexedProperty<CrossTableTotals.CalculationMode>.GetValue(totalsCalculations, keys); }
            [ApiVersion("7.11.0")]set { IndexedProperty<CrossTableTotals.CalculationMode>.SetValue(value, totalsCalculations, keys); }
        }

        /// <summary>
        /// Gets or sets the <see cref="CrossTableTotals.CalculationMode"/> with a <see cref="CategoryKey"/>.
        /// </summary>
        /// <param name="key">The key to get or set <see cref="CrossTableTotals.CalculationMode"/> for.</param>
        public CrossTableTotals.CalculationMode this[CategoryKey key]
        {
            [ApiVersion("7.11.0")]get { return IndexedProperty<CrossTableTotals.CalculationMode>.GetValue(totalsCalculations, key); }
            [ApiVersion("7.11.0")]set { IndexedProperty<CrossTableTotals.CalculationMode>.SetValue(value, totalsCalculations, key); }
        }

        /// <summary>
        /// Clears the indexed property. In the Properties dialog the cell will be cleared and the property's value in the
        /// document will return the default <see cref="CrossTableTotals.CalculationMode"/>.
        /// </summary>
        [ApiVersion("7.11.0")]
        public void Clear()
        {
            // After clearing, reads return the default calculation mode, while RootValue throws
            // until a value is set again.
            IndexedProperty<CrossTableTotals.CalculationMode>.Clear(totalsCalculations);
        }

        /// <summary>
        /// Determines whtehr or not the indexed property contains the specified key
        /// </summary>
        /// <param name="key">The key to check</param>
        /// <returns>Whether or not the indexed property contains the specified key</returns>
        [ApiVersion("7.11.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<CrossTableTotals.CalculationMode>.Contains(totalsCalculations, key);
        }

        /// <summary>
        /// Determines whtehr or not the indexed property contains an indexed property range using a containing array
        /// of keys.
        /// </summary>
        /// <param name="keys">An array containing the keys.</param>
        /// <returns>Whether or not the containing array of keys is part of the indexed property/</returns>
        [ApiVersion("7.11.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<CrossTableTotals.CalculationMode>.Contains(totalsCalculations, keys);
        }
    }
}
