using System.Globalization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Commands;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;


namespace Elteno.Dxp.Framework.Commands
{
  [DoNotUseOutsideAssemblyAttribute]
  internal class PropertyChangedQueue
  {
    private List<ChangedProperty> changedProperties;

    public PropertyChangedQueue(List<ChangedProperty> changedProperties)
    {
      this.changedProperties = changedProperties;
    }

    internal List<ChangedProperty> ChangedProperties
    {
      get { return changedProperties; }
    } 

    /// <summary>
    /// Triggers for all properties are gathered first and raised only afterwards, so handlers run
    /// after every node has been visited and each connection is raised once per entry in the list.
    /// </summary>
    internal void RaiseExternal()
    {
      List<ExternalEventHandlerConnection> externalEventHandlerConnections = new List<ExternalEventHandlerConnection>();
      foreach (ChangedProperty changedProperty in changedProperties)
      {
        if (TraceLogger.IsTraceEnabled(CommandHistory.log))
        {
          TraceLogger.Trace(CommandHistory.log, string.Format(CultureInfo.InvariantCulture, "Changed Property event: " + changedProperty.PropertyName.Internals.Name));
        }
        changedProperty.Node.FireExternalEventTriggers(changedProperty.PropertyName, changedProperty.DocumentViewKey, externalEventHandlerConnections);
      }

      foreach (ExternalEventHandlerConnection externalEventHandlerConnection in externalEventHandlerConnections)
      {
        externalEventHandlerConnection.Raise();
      }
    }
    

    /// <summary>
    /// Only nodes that are attached or shared are reported or invalidated; changes on detached
    /// nodes are skipped entirely.
    /// </summary>
    public void ProcessEventsEnqueuedByUndoRedoOrRollback(PropertyChangedAccumulator externalEventsPropertyChangedAccumulator, TransientTransactionContext transientTransactionContext)
    {
      foreach (ChangedProperty changedProperty in changedProperties)
      {
        if (changedProperty.Node.InternalNodeState == InternalNodeState.Attached ||
            changedProperty.Node.InternalNodeState == InternalNodeState.Shared)
        {
          if (transientTransactionContext == null)
          {
            // Propagate event to external if the current transaction does not have a transient transaction context
            // If we have a transient transaction context, we don't care about external events - we are doing some
            // non-atomic temporary work in a callback. Nothing is expected to get out of the process when it's done
            // as there is no resulting change in the data model.
            externalEventsPropertyChangedAccumulator.Add(changedProperty);
          }
          // Invalidation happens even inside a transient context, because live runtime values
          // become stale regardless of whether outside listeners are told.
          changedProperty.Node.DocumentNodeInternals.InvalidateRuntimeNodes(changedProperty.PropertyName, 
            changedProperty.DocumentViewKey, InvalidationLevel.NotValidInLive, InvalidationReason.ModificationOfLiveDueToUndoRedoOrRollback);
        }
      }
    }
  }
}
