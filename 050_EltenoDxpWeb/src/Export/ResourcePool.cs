using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	internal sealed class ResourcePool<T> : IDisposable where T : class, IDisposable {
		int capacity;
		int created;
		bool disposed;
		Func<T> factory;
		readonly List<T> pool = new List<T>();

		public ResourcePool(Func<T> factory, int capacity) {
			Initialize(factory, capacity);
		}

		public int Capacity {
			get {
				lock (pool) {
					return capacity;
				}
			}
		}

		/// <summary>
		/// Blocks while every created resource is in use. It returns null, with a null resource,
		/// once the pool is disposed, so callers must check for null before using the handle.
		/// </summary>
		public IDisposable Acquire(out T resource) {
			lock (pool) {
				// if this pool is disposed we will return null for the disposable
				if (disposed) {
					resource = null;
					return null;
				}
				// wait until a resource is available (or we have created all the ones we are going to need)
				while (pool.Count == 0) {
					// check if there is room to create another resource
					if (created < capacity) {
						// If the factory throws, created is not incremented and the exception
						// leaves the lock.
						resource = factory();
						created++;
						return new Handle(this, resource);
					}
					// we have to wait until a resource is available
					// the resource will come from the pool or the pool instance could be disposed when the Monitor context is exited
					Monitor.Wait(pool);
					if (disposed) {
						resource = null;
						return null;
					}
				}
				// grab the last one
				// we remove it from the List so that we don't hold a reference that would keep it from being collected
				int index = pool.Count - 1;
				resource = pool[index];
				pool.RemoveAt(index);
				return new Handle(this, resource);
			}
		}

		public void Dispose() {
			T[] disposableResources;
			lock (pool) {
				disposed = true;
				// copy the contents of the pool and clear it
				disposableResources = pool.ToArray();
				pool.Clear();
				// wake up anyone waiting on a new resource
				Monitor.PulseAll(pool);
			}
			// dispose after exiting the Monitor context
			foreach (T resource in disposableResources) {
				resource.Dispose();
			}
		}

		/// <summary>
		/// Blocks until every resource handed out under the old settings comes back, then disposes
		/// all of them. Calling this while holding a handle from this pool on the same thread waits
		/// forever.
		/// </summary>
		public void Initialize(Func<T> newFactory, int newCapacity) {
			List <IDisposable> disposableResources = new List<IDisposable>();
			lock (pool) {
				// you can't initialize a pool after it has been disposed
				if (disposed) {
					return;
				}
				// set our capacity very low so that no one will recreate while we re-initialize
				capacity = 0;
				// loop until all resources have been returned to the pool
				while (created > 0) {
					// add the pool contents to the list to dispose
					disposableResources.AddRange(pool);
					// clear the entire pool
					pool.Clear();
					// break out of the loop if we found all the ones we created
					if (disposableResources.Count >= created) {
						break;
					}
					// wait for any remaining ones to be returned before checking again
					Monitor.Wait(pool);
				}
				// reset the counter back to 0 and set the new values
				created = 0;
				factory = newFactory;
				capacity = newCapacity;
				// wake up anyone waiting on a new resource
				Monitor.PulseAll(pool);
			}
			// dispose after exiting the Monitor context
			foreach (IDisposable resource in disposableResources) {
				resource.Dispose();
			}
		}

		void Release(T resource) {
			lock (pool) {
				// if the pool is disposed we must dispose the resource
				if (disposed) {
					// A disposed pool disposes a returned resource here, because the pool's own
					// Dispose only disposes what was pooled at that moment.
					resource.Dispose();
				}
				// return it to the pool for civilized consumption
				else {
					pool.Add(resource);
				}
				// wake up anyone waiting on a new resource
				Monitor.PulseAll(pool);
			}
		}

		class Handle : IDisposable {
			readonly ResourcePool<T> pool;
			readonly T resource;
			DisposeTracker disposeTracker;

			public Handle(ResourcePool<T> pool, T resource) {
				disposeTracker = DisposeTrackerLog<Handle>.CreateDisposeTracker();
				this.pool = pool;
				this.resource = resource;
			}

			public void Dispose() {
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				pool.Release(resource);
			}
		}
	}
}
