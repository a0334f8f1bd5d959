/*
 * Keeps one filter-change dependency per filter collection and raises a single FilteredRows signal
 * for the whole set. Both constructors and ReplaceAll build the children through
 * CreateDependencies, all sharing this collection's identifier. Each constructor then calls
 * InitRuntimeProperties to attach the event relay, which fires when the Dependencies list is
 * reassigned or when any child flips its FilteredRowsChanged value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Calculations
{
    [PersistenceVersion(2, 0)]
    [Serializable, DoNotUseOutsideAssembly]
    internal class TableFilterSetCalculationDependencyCollection : CalculationDependencyCollection<TableFilterSetCalculationDependency>
    {
        /// <summary>
        /// A single static declarer shared by every instance; FilteredRowsTrigger_ builds the
        /// actual trigger for each node it is given.
        /// </summary>
        static readonly StatelessDependencyDeclarer FilteredRowsTrigger = FilteredRowsTrigger_;

        public TableFilterSetCalculationDependencyCollection(CalculationDependencyIdentifier id, IEnumerable<FilterCollection> filterSets)
            : base(id, CreateDependencies(id, filterSets))
        {
            InitRuntimeProperties();
        }

        /// <summary>
        /// Builds the whole list up front, one dependency per collection in input order. Empty
        /// input gives an empty list, and a collection listed twice gets two dependencies.
        /// </summary>
        internal static IEnumerable<TableFilterSetCalculationDependency> CreateDependencies(CalculationDependencyIdentifier id, IEnumerable<FilterCollection> filterSets)
        {
            var ret = new List<TableFilterSetCalculationDependency>();
            foreach (var fc in filterSets)
            {
                ret.Add(new TableFilterSetCalculationDependency(id, fc));
            }
            return ret;
        }

        private void InitRuntimeProperties()
        {
            CreateEventRelay(PropertyNames.FilteredRows, FilteredRowsTrigger);
        }

        #region PropertyNames
#pragma warning disable CA1724 // Type names should not match namespaces
        /// <exclude/>
        [DoNotUseOutsideAssembly]
        public new abstract class PropertyNames : CalculationDependencyCollection<TableFilterSetCalculationDependency>.PropertyNames
        {
            /// <exclude/>
            protected PropertyNames() { }

            #region Property Names List
            /// <exclude/>
            public static readonly PropertyName FilteredRows = DocumentNode.PropertyNames.CreatePropertyName("FilteredRows");
            #endregion
        }
#pragma warning restore CA1724 // Type names should not match namespaces
        #endregion

        private static Trigger FilteredRowsTrigger_(DocumentNode node)
        {
            // A child signals a change by toggling FilteredRowsChanged, so every real change is a
            // new value that this subtree trigger sees.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(node, CalculationDependencyCollection<TableFilterSetCalculationDependency>.PropertyNames.Dependencies),
                Trigger.CreateSubTreeTrigger(node, typeof(TableFilterSetCalculationDependency), TableFilterSetCalculationDependency.PropertyNames.FilteredRowsChanged)
            );
        }


        internal void ReplaceAll(IEnumerable<FilterCollection> sets)
        {
            // Reassigning Dependencies fires the property-trigger half of FilteredRowsTrigger_, so
            // replacing the set is itself reported as a FilteredRows change.
            Dependencies = CreateDependencies(this.Id, sets);
        }

        protected TableFilterSetCalculationDependencyCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Deserialized instances also need the relay, so it is attached here as in the public
            // constructor.
            InitRuntimeProperties();
        }
    }
}
