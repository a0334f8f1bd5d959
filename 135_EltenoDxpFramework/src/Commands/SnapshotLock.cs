using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
  /// <summary>
  /// The SnapshotLock is a lock that will provide mutal excusion between threads. Reentrancy
  /// is not allowed for this lock so it is important to make sure that the same thread will not
  /// try to access the same lock from different locations
  /// </summary>
  [DoNotUseOutsideAssemblyAttribute]
  internal class SnapshotLock
  {
    /// <summary>
    /// Not reentrant: a thread calling Acquire twice without releasing first blocks itself forever.
    /// </summary>
    public SnapshotLock()
    {
      this.busyProof = null;
      this.heldByThread = null;
    }

    /// <summary>
    /// Tells whether the lock is acquired by the thread we are currently in.
    /// </summary>
    public bool IsHeldByCurrentThread
    {
      get { return heldByThread == Thread.CurrentThread; }
    }

    /// <summary>
    /// Attempt to acquire the SnapshotLock from the thread we execute on. If the SnapshotLock is held
    /// by any thread, block until the lock is released.
    ///
    /// This method returns a proof that can (and must) be used when releasing the lock.
    ///
    /// </summary>
    public object Acquire()
    {
      lock (this)
      {
        // The loop re-checks after every wake-up because PulseAll wakes all waiters and only one
        // of them gets the lock.
        while (this.busyProof != null)
        {
          Monitor.Wait(this);
        }

        // A fresh object each time makes each proof unique, so a proof kept from an earlier
        // acquisition cannot release a later one.
        this.busyProof = new object();
          this.heldByThread = Thread.CurrentThread;

          return this.busyProof;
      }
    }

    /// <summary>
    /// Release the SnapshotLock. A proof must be supplied, the proof is retrived in the method Acquire.
    /// </summary>
    public void Release(object proof)
    {
      lock (this)
      {
        // Compared by reference; a wrong or stale proof throws and leaves the lock held.
        if (proof == this.busyProof)
        {
          this.busyProof = null;
          this.heldByThread = null;

          Monitor.PulseAll(this);
        }
        else
        {
          throw ExceptionHelper.InvalidOperation("Attempt to release busy lock without holding it.");
        }
      }
    }

    // If the 'busyProof' is not null, then the lock is acquired.
    private object busyProof;

    // The thread that currently holds the lock, or null if the lock is free.
    private Thread heldByThread;
  }
}
