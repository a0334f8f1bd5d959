using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for FilterPanel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoFilterPanelWrapper : IEltenoFilterPanel
    {
        /// <summary>
        /// Gets or sets FilterPanel object which will be used for EltenoFilterPanelWrapper object.
        /// </summary>
        private readonly FilterPanel filterPanel;
        /// <summary>
        /// Initializes EltenoFilterPanelWrapper object.
        /// </summary>
        /// <param name="filterPanel">FilterPanel object that will be used for wrapper object.</param>
        public EltenoFilterPanelWrapper(FilterPanel filterPanel)
        {
            // The wrapper keeps a reference to the panel, not a copy, so every property read
            // reflects the panel's current state.
            this.filterPanel = filterPanel;
        }

        /// <summary>
        /// Gets list of filter collections of used filtering scheme.
        /// </summary>
        public IList<IEltenoFilterCollection> FilteringSchemeReference
        {
            get
            {
                // A new list of new wrappers is built on every read. Cache the result if it is
                // used in a loop.
                List<IEltenoFilterCollection> filterCollections = new List<IEltenoFilterCollection>();
                // A panel with no filtering scheme reference yields an empty list rather than
                // null, so callers can iterate without checking.
                if (this.filterPanel.FilteringSchemeReference != null)
                {
                    foreach (FilterCollection filterCollection in this.filterPanel.FilteringSchemeReference)
                    {
                        filterCollections.Add(new EltenoFilterCollectionWrapper(filterCollection));
                    }
                }

                return filterCollections;
            }
        }
        /// <summary>
        /// Gets list of filter table groups.
        /// </summary>
        public IList<IEltenoTableGroup> TableGroups
        {
            get
            {
                // A fresh list is built on each read. Its order follows the panel's TableGroups
                // enumeration.
                List<IEltenoTableGroup> tableGroups = new List<IEltenoTableGroup>();
                foreach (TableGroup tableGroup in this.filterPanel.TableGroups)
                {
                    tableGroups.Add(new EltenoTableGroupWrapper(tableGroup));
                }

                return tableGroups;
            }
        }
    }
}
