using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wrapper class for table group.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTableGroupWrapper : EltenoFilterGroupWrapper, IEltenoTableGroup
    {
        /// <summary>
        ///     Gets or sets TableGroup object which will be used for EltenoTableGroupWrapper object.
        /// </summary>
        private readonly TableGroup tableGroup;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTableGroupWrapper" /> class.
        /// </summary>
        /// <param name="tableGroup">
        ///     TableGroup object that will be used for wrapper object.
        /// </param>
        public EltenoTableGroupWrapper(TableGroup tableGroup)
            : base(tableGroup)
        {
            this.tableGroup = tableGroup;
        }

        /// <summary>
        ///     Gets filter collection reference.
        /// </summary>
        public IEltenoFilterCollection FilterCollectionReference
        {
            // A new collection wrapper is created on every read.
            get { return new EltenoFilterCollectionWrapper(this.tableGroup.FilterCollectionReference); }
        }

        /// <summary>
        ///     Gets subgroups.
        /// </summary>
        public IEnumerable<IEltenoFilterGroup> Subgroups
        {
            get
            {
                List<IEltenoFilterGroup> filterGroups = new List<IEltenoFilterGroup>();
                // Subgroups are wrapped as plain filter groups, so only the members of
                // IEltenoFilterGroup are reachable through them.
                foreach (FilterSubGroup filterSubGroup in this.tableGroup.SubGroups)
                {
                    filterGroups.Add(new EltenoFilterSubgroupWrapper(filterSubGroup));
                }

                return filterGroups;
            }
        }
    }
}
