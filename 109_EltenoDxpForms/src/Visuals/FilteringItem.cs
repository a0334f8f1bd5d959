/*
 * Immutable pair of a display name and an optional DataSelection. The one-argument constructor
 * leaves the selection null.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class FilteringItem
    {
        readonly DataSelection dataSelection;
        readonly string name = String.Empty;

        /// <summary>
        /// A new filtering that has no data selection yet.
        /// </summary>
        public FilteringItem(string name) : this(name, null)
        {
        }

        public FilteringItem(string name, DataSelection dataSelection)
        {
            // Overwrites the String.Empty initializer, so a null name stays null.
            this.name = name;
            this.dataSelection = dataSelection;
        }

        public DataSelection DataSelection
        {
            get
            {
                return this.dataSelection;
            }            
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }
}
