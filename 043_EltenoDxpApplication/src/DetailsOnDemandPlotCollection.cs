/*
 * Hands out details-on-demand plots keyed by a data table and a marking, and prunes plots whose
 * data is gone. Lookup first returns an existing plot for the same table whose filterings contain
 * the marking. Failing that, it duplicates another plot on the same table and points the copy at
 * the marking, or else builds a new table plot through the visual registry. RemoveUnusedPlots runs
 * after configuration and whenever the data manager's table or marking lists change. A second
 * handler throws if a nested visual's type id changes to something that is not a visualization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// The collection of <see cref="Visual"/>s used by the active Details-On-Demand container.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class DetailsOnDemandPlotCollection : DocumentNodeList<Visual>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        internal DetailsOnDemandPlotCollection()
        {
        }

        /// <summary>
        /// Serialization constructor; the base constructor restores the stored items.
        /// </summary>
        private DetailsOnDemandPlotCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <inheritdoc/>
        protected override void OnConfigure()
        {
            base.OnConfigure();

            // Runs after base configuration so that plots referring to tables or markings absent
            // from the data manager are dropped.
            RemoveUnusedPlots();
        }

        /// <inheritdoc />
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            DataManager dm = Context.GetService<DataManager>();
            // The composite trigger fires on a change to the items of either the table collection
            // or the marking collection, so deleting a marking removes the plots filtered by it.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (a, b) =>
            {
                RemoveUnusedPlots();
            },
            Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(dm.Tables, DataTableCollection.PropertyNames.Items), Trigger.CreatePropertyTrigger(dm.Markings, DataMarkingSelectionCollection.PropertyNames.Items)));

            // The subtree trigger fires when the TypeId of any Visual beneath this list changes.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (changedNode, propertyName) =>
            {
                Visual nested = (Visual)changedNode;
                if (nested.As<Visuals.Visualization>() == null)
                {
                    // This should never happen...
                    throw new InvalidOperationException(Localization.Format("A DetailsOnDemand plot cannot be converted to a '{0}'", nested.TypeId));
                }
            },
            Trigger.CreateSubTreeTrigger(this, typeof(Visual), Visual.PropertyNames.TypeId));
        }

        /// <summary>
        /// Looks up a plot in the collection, using the supplied data table and marking, instantiating new ones as needed.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Visual Lookup(DataTable dataTable, DataMarkingSelection marking)
        {
            foreach (Visual visual in this)
            {
                var plot = visual.As<Visuals.Visualization>();
                // The table must be the same reference, and the marking only needs to be among the
                // filterings, so other filterings may also be present.
                if (plot != null && plot.Data.DataTableReference == dataTable && plot.Data.Filterings.Contains(marking))
                {
                    return visual;
                }
            }

            // Reached when no plot matches both keys; a plot on the same table with another
            // marking serves as a template, so its settings carry over to the copy.
            var detail = FindBlueprint(dataTable);
            if (detail != null)
            {
                var newInstance = detail.Duplicate();
                Add(newInstance);
                // The cast assumes the copied content is a DetailsOnDemandTablePlot and throws
                // InvalidCastException otherwise.
                Visualization plot = (DetailsOnDemandTablePlot)newInstance.InternalContent;
                plot.Data.Filterings.ReplaceAll(new[] { marking });
                return newInstance;
            }
            
            // Fallback when no plot in the list uses this table.
            var factory = Context.GetService<VisualRegistry>().LookupFactory(VisualTypeIdentifiers.DetailsOnDemandTable);
            Visualization newPlot = (DetailsOnDemandTablePlot)factory.Create(this);
            var newVisual = new Visual(newPlot);
            Add(newVisual);
            // Initialize runs only after the visual is in the list, and the data settings below
            // are applied after initialization.
            factory.Initialize(newPlot);

            // At this point we know that newPlot is correctly initialized
            newPlot.Data.DataTableReference = dataTable;
            newPlot.Data.Filterings.ReplaceAll(new[] { marking });
            // Turned off so that rows come from the marking alone rather than from the active
            // filtering as well.
            newPlot.Data.UseActiveFiltering = false;
            newPlot.AutoConfigure();

            return newVisual;
        }

        private Visual FindBlueprint(DataTable dataTable)
        {

            foreach (Visual visual in this)
            {
                var plot = visual.As<Visuals.Visualization>();
                // Matches on table only and returns the first such plot in list order.
                if (plot != null && plot.Data.DataTableReference == dataTable)
                {
                    return visual;
                }
            }

            return null;
        }

        private void RemoveUnusedPlots()
        {
            DataManager dm = Context.GetService<DataManager>();
            List<Visual> plotsToKeep = new List<Visual>();
            foreach (Visual visual in this)
            {
                var plot = visual.As<Visuals.Visualization>();
                if (plot != null)
                {
                    DataTable table = plot.Data.DataTableReference;
                    // A marking counts only when there is exactly one filtering and it is a
                    // DataMarkingSelection; with zero or two filterings the plot is dropped.
                    DataMarkingSelection marking = plot.Data.Filterings.Count == 1 ? plot.Data.Filterings[0] as DataMarkingSelection : null;
                    // The table is checked by reference but the marking by name.
                    if (table != null && dm.Tables.Contains(table) && marking != null && dm.Markings.Contains(marking.Name))
                    {
                        plotsToKeep.Add(visual);
                    }
                }
            }

            // The list is rewritten with the survivors in their original order, and visuals that
            // are not visualizations are removed as well.
            ReplaceAll(plotsToKeep);
        }
    }
}
