using System;
using System.Collections.Concurrent;
using System.Threading;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Commands
{
  /// <summary>
  /// Tracks one transient transaction across generations. It stays alive while it is open, while
  /// snapshots reference it, or while nested contexts exist, and it is disposed only when all three
  /// have ended. The instance lock guards the ref count, the disposed flag, the hole list, and
  /// replacement of the nested array.
  /// </summary>
  internal class ThreadSafeTransientTransactionContext
  {
    private readonly TransientTransactionContextManager transientTransactionContextManager;
    
    public ThreadSafeTransientTransactionContext(TransientTransactionContextManager transientTransactionContextManager, int firstGeneration,
      ThreadSafeTransientTransactionContext outerThreadSafeTransientTransactionContext, int nestingLevel)
    {
      this.transientTransactionContextManager = transientTransactionContextManager;
      this.firstGeneration = firstGeneration;
      // MaxValue means still open; Close lowers it, and the dispose checks use it to tell whether
      // the context is still open.
      this.lastGeneration = Int32.MaxValue;
      this.outerThreadSafeTransientTransactionContext = outerThreadSafeTransientTransactionContext;
      this.runtimePropertyTransientTransactionHoleMapping = new ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole>();
      this.streamingPropertyTransientTransactionHoleMapping = new ConcurrentDictionary<IAssignableRuntimePropertyValue, int>();
      this.undoablePropertyTransientTransactionHoleMapping = new ConcurrentDictionary<ValiditySpan, int>();
      this.nestingLevel = nestingLevel;
      // Starts as an empty array rather than null, so the Length checks never need a null test.
      this.nestedThreadSafeTransientTransactionContexts = new ThreadSafeTransientTransactionContext[] {};
      this.snapshotRefCount = 0;
      this.disposed = false;
      this.runtimePropertyTransientTransactionHolesWhileTransactionIsOpen = new System.Collections.Generic.List<IRuntimePropertyTransientTransactionHole>();
      Interlocked.Increment(ref instanceCount);
      CorePerformanceCounters.DocumentModelFramework.ThreadSafeTransientTransactionContextCreated();
    }

    public static int InstanceCount
    {
      get { return instanceCount; }
    }

    // Adds an element to a thread safe transient transaction context array. A new array is created, since this array is held internally
    // we do not want to change an immutable array since all threads have access. We create a new array instead and return a reference the the new one.
    public static ThreadSafeTransientTransactionContext[] Add(ThreadSafeTransientTransactionContext[] contexts, ThreadSafeTransientTransactionContext context)
    {
      int length = contexts.Length;
      ThreadSafeTransientTransactionContext[] newContexts = new ThreadSafeTransientTransactionContext[length + 1];

      for (int i = 0; i < length; i++)
        newContexts[i] = contexts[i];

      newContexts[length] = context;

      return newContexts;
    }

    // Removes an element from a thread safe transient transaction context array. A new array is created, since this array is held internally
    // we do not want to change an immutable array since all threads have access. We create a new array instead and return a reference to the new one.
    public static ThreadSafeTransientTransactionContext[] Remove(ThreadSafeTransientTransactionContext[] contexts, ThreadSafeTransientTransactionContext context)
    {
      // Copies every element except the first match of the context. For example, removing B from
      // [A,B,C] returns [A,C]. Removing from an empty array throws.
      int origLength = contexts.Length;
      if (origLength == 0)
        throw new InvalidOperationException("Attempt to remove from an empty collection");
      int length = origLength - 1;
      ThreadSafeTransientTransactionContext[] newContexts = new ThreadSafeTransientTransactionContext[length];

      int i = 0, j = 0;
      for (; i < length; i++)
      {
        if (contexts[j] == context)
          j++;
        newContexts[i] = contexts[j];
        j++;
      }
      // This check is reached when no element was skipped, so the last element must be the target;
      // otherwise the context was not present and the method throws.
      if (i == j && contexts[j] != context)
        throw new InvalidOperationException("Attempt to remove a context that is not in the collection");
      return newContexts;
    }

    public RuntimePropertyTransientTransactionHole<T> CreateRuntimePropertyTransientTransactionHoleOnApplicationThread<T>(int currentGeneration, bool isDetached, 
        IRuntimePropertyMultiplexorLockObject<T> owner)
    {
      // A detached owner gets a hole ending one generation before it starts; for example,
      // generation 10 gives the range 10..9, which covers no generation.
      int hole1FirstGeneration = currentGeneration;
      int hole1LastGeneration = (isDetached ? currentGeneration -1 : Int32.MaxValue);
      RuntimePropertyTransientTransactionHole<T> result = new RuntimePropertyTransientTransactionHole<T>(this, owner, hole1FirstGeneration, hole1LastGeneration);
      // The hole is built outside the lock, and only its registration is locked; a closed
      // transaction throws here.
      lock (this)
      {
        if (this.runtimePropertyTransientTransactionHolesWhileTransactionIsOpen == null)
          throw new InvalidOperationException("Attempt to create a runtime property transient transaction hole for a transient transaction that is closed.");
        runtimePropertyTransientTransactionHolesWhileTransactionIsOpen.Add(result);
      }
      return result;
    }

    public RuntimePropertyTransientTransactionHole<T> CreateRuntimePropertyTransientTransactionHole<T>(IRuntimePropertyMultiplexorLockObject<T> owner, 
      int firstGen, out bool isTransientTransactionOpen)
    {
      // Unlike the application-thread variant, a closed transaction does not throw. The hole takes
      // the current last generation, and the caller is told whether it was registered.
      lock (this)
      {
        RuntimePropertyTransientTransactionHole<T> result = new RuntimePropertyTransientTransactionHole<T>(this, owner, firstGen, lastGeneration);
        if (this.runtimePropertyTransientTransactionHolesWhileTransactionIsOpen == null)
          isTransientTransactionOpen = false;
        else
        {
          this.runtimePropertyTransientTransactionHolesWhileTransactionIsOpen.Add(result);
          isTransientTransactionOpen = true;
        }
        return result;
      }
    }

    public static int GetNestingLevel(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
    {
      return threadSafeTransientTransactionContext == null? 0 : threadSafeTransientTransactionContext.NestingLevel;
    }

    // Outer thread safe transient transaction context
    public ThreadSafeTransientTransactionContext OuterThreadSafeTransientTransactionContext
    {
      get { return this.outerThreadSafeTransientTransactionContext; }
    }

    // First generation where this transient transaction mapping is valid
    public int FirstGeneration
    {
      get { return this.firstGeneration; }
    }

    // The nesting level on which this thread safe transient transaction context lives
    public int NestingLevel
    {
      get { return this.nestingLevel; }
    }

    // The mapping for run time properties
    public ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole> RuntimePropertyTransientTransactionHoleMapping
    {
      get { return this.runtimePropertyTransientTransactionHoleMapping; }
    }

    // The mapping for streaming properties
    public ConcurrentDictionary<IAssignableRuntimePropertyValue, int> StreamingPropertyTransientTransactionHoleMapping
    {
      get { return this.streamingPropertyTransientTransactionHoleMapping; }
    }

    // The mapping for undoable properties
    public ConcurrentDictionary<ValiditySpan, int> UndoablePropertyTransientTransactionHoleMapping
    {
      get { return this.undoablePropertyTransientTransactionHoleMapping; }
    }

    // The last generation where the transient transaction is valid
    public int LastGeneration
    {
      get { return this.lastGeneration; }
    }

    // Called when the transient transaction is closed, so that it can no longer be modified or referenced
    // by new snapshots.
    public void Close()
    {
      // Read outside the lock; the adjacent comment relies on the generation being stable during
      // Close.
      int currentGenerationNumber = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber; // currentGenerationNumber can't change here.
      System.Collections.Generic.List<IRuntimePropertyTransientTransactionHole> holes; // Avoid calling outside the lock, as that can lead to deadlocks.
      bool disposeIt = false;
      lock (this) 
      {
        // The context is valid up to the generation before the current one; for example,
        // generation 20 gives a last generation of 19.
        lastGeneration = currentGenerationNumber - 1;
        holes = runtimePropertyTransientTransactionHolesWhileTransactionIsOpen;
        runtimePropertyTransientTransactionHolesWhileTransactionIsOpen = null;
        // Disposal is decided under the lock but run outside it, because Dispose calls into the
        // outer context or the manager, which take their own locks.
        disposeIt = (snapshotRefCount == 0 && nestedThreadSafeTransientTransactionContexts.Length == 0);
        disposed = disposeIt;
      }
      // All holes are closed before any triggers are restored, so restored triggers see every hole
      // already closed.
      foreach (IRuntimePropertyTransientTransactionHole hole in holes)
        hole.Close(currentGenerationNumber);
      foreach (IRuntimePropertyTransientTransactionHole hole in holes)
        hole.RestoreTriggersAtTransientTransactionRollback();
      if (disposeIt)
        Dispose();
    }

    // Create a new nested
    public ThreadSafeTransientTransactionContext CreateNested(int currentGenerationNumber)
    {
      // Nesting level is one deeper than this context, and the first generation is the caller's
      // current generation.
      ThreadSafeTransientTransactionContext result = new ThreadSafeTransientTransactionContext(transientTransactionContextManager, currentGenerationNumber, this, nestingLevel + 1);
      lock (this)
      {
        nestedThreadSafeTransientTransactionContexts = Add(nestedThreadSafeTransientTransactionContexts, result);
      }
      return result;
    }

    public static ThreadSafeTransientTransactionContext[] GetNestedThreadSafeTransientTransactionContexts(CommandHistory commandHistory, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
    {
      // With no context, the manager's top-level contexts are returned, so callers treat the root
      // and nested levels the same way.
      return threadSafeTransientTransactionContext == null? commandHistory.TransientTransactionContextManager.ThreadSafeTransientTransactionContexts : threadSafeTransientTransactionContext.NestedThreadSafeTransientTransactionContexts;
    }

    // The nested thread safe transient transaction contexts. The array is empty if there are none.
    public ThreadSafeTransientTransactionContext[] NestedThreadSafeTransientTransactionContexts
    {
      get { return nestedThreadSafeTransientTransactionContexts; }
    }

    // Decreases the reference counter. The reference counter indicates that there
    // is a snapshot which references this current thread safe transient transaction context.
    public void DecreaseSnapshotRefCount()
    {
      // Dropping to zero disposes only when the context is also closed and has no nested contexts;
      // decreasing past zero throws.
      lock (this)
      {
        if (this.snapshotRefCount == 0)
          throw new InvalidOperationException("Attempt to decrease the reference counter on a thread safe transient transaction context when it is already 0.");
        snapshotRefCount--;
        if (snapshotRefCount > 0 || nestedThreadSafeTransientTransactionContexts.Length > 0 || lastGeneration == Int32.MaxValue)
          return;
        disposed = true;
      }
      Dispose();
    }

    // Increases the reference counter. The reference counter indicates that there
    // is a snapshot which references this current thread safe transient transaction context.
    public void IncreaseSnapshotRefCount()
    {
      lock (this)
      {
        // A disposed context cannot be revived by a new snapshot reference.
        if (disposed)
          throw new InvalidOperationException("Attempt to increase the reference counter on a disposed thread safe transaction context.");
        snapshotRefCount++;
      }
    }

    /// <summary>
    /// Called by a nested context when it is disposed, and this may cascade disposal up to the
    /// outermost context.
    /// </summary>
    private void RemoveNested(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
    {
      lock (this)
      {
        nestedThreadSafeTransientTransactionContexts = Remove(nestedThreadSafeTransientTransactionContexts, threadSafeTransientTransactionContext);
        if (nestedThreadSafeTransientTransactionContexts.Length > 0 || snapshotRefCount > 0 || lastGeneration == Int32.MaxValue)
          return;
        disposed = true;
      }
      Dispose();
    }

    /// <summary>
    /// Not idempotent: callers set disposed under the lock first, so each context is removed from
    /// its parent only once.
    /// </summary>
    private void Dispose()
    {
      // A nested context unregisters from its outer context; a top-level one unregisters from the
      // manager.
      if (outerThreadSafeTransientTransactionContext != null)
        outerThreadSafeTransientTransactionContext.RemoveNested(this);
      else
        transientTransactionContextManager.Remove(this);
      Interlocked.Decrement(ref instanceCount);
      CorePerformanceCounters.DocumentModelFramework.ThreadSafeTransientTransactionContextDisposed();
    }
    
    /// <summary>
    /// Counts live instances across all contexts, updated with Interlocked since contexts are
    /// created and disposed on several threads.
    /// </summary>
    private static int instanceCount;

    private int snapshotRefCount;
    private bool disposed;

    // When a thread safe transient transaction context is created from another thread safe transient transaction context
    // it is being refered to as the outer context. Otherwise this field is null.
    private readonly ThreadSafeTransientTransactionContext outerThreadSafeTransientTransactionContext;

    // The first generation where this transaction is valid
    private readonly int firstGeneration;

    // The last generation where this transaction is valid
    private int lastGeneration;

    // A list of holes created while the transaction is open
    private System.Collections.Generic.List<IRuntimePropertyTransientTransactionHole> runtimePropertyTransientTransactionHolesWhileTransactionIsOpen;

    // A mapping from the object to the hole that it stores
    private readonly ConcurrentDictionary<IAssignableRuntimePropertyValue, int> streamingPropertyTransientTransactionHoleMapping;
    private readonly ConcurrentDictionary<IRuntimePropertyMultiplexor, IRuntimePropertyTransientTransactionHole> runtimePropertyTransientTransactionHoleMapping;
    private readonly ConcurrentDictionary<ValiditySpan, int> undoablePropertyTransientTransactionHoleMapping;
    
    // The nesting level of this thread safe transient transaction context
    private readonly int nestingLevel;

    // Nested thread safe transient transaction contexts are stored here. The array is replaced, never modified,
    // when contexts are added or removed.
    private ThreadSafeTransientTransactionContext[] nestedThreadSafeTransientTransactionContexts;
  }
}
