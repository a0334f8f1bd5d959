/*
 * Bundles three transient transaction mappings with the ThreadSafeTransientTransactionContext they
 * belong to. Code handed this object can therefore reach both the mappings and the shared context.
 * All four references are fixed at construction and exposed read-only. When matching these
 * mappings against the thread-safe context's dictionaries, go by key type. The mapping exposed as
 * StreamingPropertyValue is keyed by ValiditySpan, and the assignable-value mapping by
 * IAssignableRuntimePropertyValue.
 */
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
  // A structure for holding a transient transaction context that also knows the thread safe transient transaction context from which it came.
  [DoNotUseOutsideAssemblyAttribute]
  internal class TransientTransactionContext
  {
    // Constructor. Use "empty" to create a context that is empty.
    public TransientTransactionContext(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, TransientTransactionMapping<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole> multiplexorTransientTransactionHoleMapping, 
      TransientTransactionMapping<IAssignableRuntimePropertyValue, int> assignableRuntimePropertyValueTransientTransactionHoleMapping,
      TransientTransactionMapping<ValiditySpan, int> streamingPropertyValueTransientTransactionHoleMapping)
    {
      // No argument is checked for null, so each getter returns exactly what was passed in.
      this.multiplexorTransientTransactionHoleMapping = multiplexorTransientTransactionHoleMapping;
      this.assignableRuntimePropertyValueTransientTransactionHoleMapping = assignableRuntimePropertyValueTransientTransactionHoleMapping;
      this.streamingPropertyValueTransientTransactionHoleMapping = streamingPropertyValueTransientTransactionHoleMapping;
      this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
    }

    public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
    {
      get
      {
        return this.threadSafeTransientTransactionContext;
      }
    }

    public TransientTransactionMapping<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole> MultiplexorTransientTransactionHoleMapping { get { return this.multiplexorTransientTransactionHoleMapping; } }
    public TransientTransactionMapping<IAssignableRuntimePropertyValue, int> AssignableRuntimePropertyValueTransientTransactionHoleMapping { get { return this.assignableRuntimePropertyValueTransientTransactionHoleMapping; } }
    /// <summary>
    /// This mapping is keyed by ValiditySpan; in ThreadSafeTransientTransactionContext, the
    /// ValiditySpan dictionary is the one exposed as
    /// UndoablePropertyTransientTransactionHoleMapping.
    /// </summary>
    public TransientTransactionMapping<ValiditySpan, int> StreamingPropertyValueTransientTransactionHoleMapping { get { return this.streamingPropertyValueTransientTransactionHoleMapping; } }
    private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;
    private readonly TransientTransactionMapping<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole> multiplexorTransientTransactionHoleMapping;
    private readonly TransientTransactionMapping<IAssignableRuntimePropertyValue, int> assignableRuntimePropertyValueTransientTransactionHoleMapping;
    private readonly TransientTransactionMapping<ValiditySpan, int> streamingPropertyValueTransientTransactionHoleMapping;
  }
}
