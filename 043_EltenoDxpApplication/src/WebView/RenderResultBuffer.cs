/*
 * Keeps a bounded queue of cloned disposable render results, oldest at the front and newest at the
 * back. Adding a result starts the previous newest item's minTime countdown, while the newest item
 * never expires. A one-shot timer is armed once two items exist. On each tick it drops expired
 * items from the front and rearms while more than one item remains. Frozen items survive expiry
 * and the size cap, so they stay at the front. All state sits behind one lock, and evicted items
 * go into a DisposableCollection whose using block ends after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.WebView
{
	internal sealed class RenderResultBuffer<TResult> : IDisposable where TResult : IDisposable
	{
		private readonly ApplicationThread applicationThread;
		private readonly LinkedList<Item> results = new LinkedList<Item>();
		private readonly int maxNumberOfItems;
		private readonly int minTime;
		private readonly ITimeProvider timeProvider;
		private readonly object lockObject = new object();
		private IDisposable cleanupTimer;
		private bool disposed;

		public RenderResultBuffer(ApplicationThread applicationThread, int maxNumberOfItems = 5, int minTime = 5000, ITimeProvider timeProvider = null)
		{
			// At least two items must fit: the latest one and one older one. minTime may be zero,
			// so superseded items expire on the next tick.
			Robustness.Validate(maxNumberOfItems > 1, "maxNumberOfItems must be greater than one.");
			Robustness.Validate(minTime >= 0, "minTime must be greater than or equal to zero.");

			this.applicationThread = applicationThread;
			this.maxNumberOfItems = maxNumberOfItems;
			this.minTime = minTime;
			// A null provider falls back to the real clock and System.Threading timers.
			this.timeProvider = timeProvider ?? new TimeProvider();
		}

		public int Length
		{
			get
			{
				lock (this.lockObject)
				{
					return this.results.Count;
				}
			}
		}

		public void Add(TResult result)
		{
			// The buffer stores a clone of this handle, so the temporary handle can be disposed
			// when Add returns.
			using (DisposeHandle<TResult> handle = DisposeHandle<TResult>.Create(result))
			{
				this.Add(handle);
			}
		}

		public void Add(DisposeHandle<TResult> result)
		{
			using (DisposableCollection disposables = new DisposableCollection())
			{
				lock (this.lockObject)
				{
					if (this.disposed)
					{
						return;
					}

					// The new item gets ExpireTime MaxValue, so only superseded items can expire.
					// With minTime 5000, a newest item superseded at time T expires at T+5s.
					if (this.results.Count > 0)
					{
						// Update expire time on previously latest item
						this.results.Last().ExpireTime = this.timeProvider.Now.AddMilliseconds(this.minTime);
					}

					this.Enqueue(new Item()
					{
						Result = result.Clone(),
						ExpireTime = DateTime.MaxValue,
					});

					// Clean-up extra items above max number
					if (this.results.Count > this.maxNumberOfItems)
					{
						// The queue is now one over the cap. A frozen front item is kept when the
						// cap exceeds two, and the next-oldest item is evicted instead. With a cap
						// of two, the frozen item is evicted anyway.
						var itemToRemove = this.Dequeue();
						if(itemToRemove.Frozen && maxNumberOfItems > 2)
						{
							//Keep the frozen item and remove the next one instead
							var oldestItem = this.Dequeue();
							disposables.Add(oldestItem);
							this.PushItemAtFront(itemToRemove);
						}
						else
						{
							disposables.Add(itemToRemove);
						}
					}

					// The timer is only needed once some item can expire, which takes at least two
					// items.
					if (this.cleanupTimer == null && this.results.Count >= 2)
					{
						this.cleanupTimer = this.timeProvider.Timer(this.OnTimer, this.minTime);
					}
				}
			}
		}

		public void FreezeItem(Predicate<TResult> predicate)
		{
			lock (this.lockObject)
			{
				if (this.disposed)
				{
					return;
				}

				foreach (Item item in this.results)
				{
					// This assigns rather than sets, so every non-matching item is unfrozen and
					// only the latest selection stays frozen.
					item.Frozen = predicate(item.Result.Value);
				}
			}
		}

		public void ThawItem(Predicate<TResult> predicate)
		{
			lock (this.lockObject)
			{
				if (this.disposed)
				{
					return;
				}

				foreach (Item item in this.results)
				{
					// Unlike FreezeItem, this leaves non-matching items in their current frozen
					// state.
					if(predicate(item.Result.Value))
						item.Frozen = false;
				}
			}
		}

		public void Dispose()
		{
			using (DisposableCollection disposables = new DisposableCollection())
			{
				lock (this.lockObject)
				{
					if (this.disposed)
					{
						return;
					}

					this.disposed = true;
					// The timer is null if the buffer never held two items. OnTimer rechecks the
					// disposed flag in case a callback is already running.
					this.cleanupTimer.DisposeIfNotNull();

					disposables.AddRange(this.results.ToList());
					this.results.Clear();
				}
			}
		}

		public DisposeHandle<TResult> TryGetLatestDoNotUse()
		{
			lock (this.lockObject)
			{
				if (this.disposed || this.results.Count == 0)
				{
					return null;
				}

				// The caller owns and must dispose the returned clone.
				return this.results.Last().Result.Clone();
			}
		}

		public DisposeHandle<TResult> TryGetResult(Predicate<TResult> predicate, bool returnLastMatch = false)
		{
			using (DisposableList<DisposeHandle<TResult>> clonedResults = new DisposableList<DisposeHandle<TResult>>())
			{
				lock (this.lockObject)
				{
					if (this.disposed)
					{
						return null;
					}

					// The clones are taken under the lock, so the predicate runs without holding
					// it. The list's using block ends on return, so the match is cloned once more
					// for the caller.
					clonedResults.List.AddRange(this.results.Select(item => item.Result.Clone()));
				}

				var returnResult = returnLastMatch
					? clonedResults.List.LastOrDefault(r => predicate(r.Value))
					: clonedResults.List.FirstOrDefault(r => predicate(r.Value));

				return returnResult?.Clone();
			}
		}

		private void PushItemAtFront(Item firstInQueue)
		{
			this.results.AddFirst(firstInQueue);
		}

		private void Enqueue(Item item)
		{
			// Add item last in queue
			this.results.AddLast(item);
		}

		private Item Peek()
		{
			// Return item first in queue
			return this.results.First.Value;
		}

		private Item Dequeue()
		{
			// Return and remove item first in queue
			Item result = this.results.First.Value;
			this.results.RemoveFirst();
			return result;
		}

		private void OnTimer(object args)
		{
			// With the default provider this runs on a timer thread, so it impersonates the
			// application thread before touching the buffer.
			this.applicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(() =>
			{
				using (DisposableCollection disposables = new DisposableCollection())
				{
					lock (this.lockObject)
					{
						if (this.disposed)
						{
							return;
						}

						List<Item> tempFrozenItems = new List<Item>();

						DateTime now = this.timeProvider.Now;
						// The newest item always stays. Scanning stops at the first unexpired
						// item, because earlier-superseded items sit nearer the front.
						while (this.results.Count > 1 && this.Peek().ExpireTime <= now)
						{
							Item itemToRemove = this.Dequeue();
							if (itemToRemove.Frozen)
							{
								//Frozen items must be placed somewhere
								tempFrozenItems.Add(itemToRemove);
							}
							else
							{
								disposables.Add(itemToRemove);
							}
						}

						// Walking in reverse with AddFirst restores the original order: if F1 and
						// F2 were removed in that order, pushing F2 and then F1 leaves F1, F2 at
						// the front.
						for (int i = tempFrozenItems.Count - 1; i >= 0; i--)
						{
							PushItemAtFront(tempFrozenItems[i]);
						}

						// The timer fires only once, so it is replaced rather than reused.
						this.cleanupTimer.Dispose();
						this.cleanupTimer = null;

						if (this.results.Count > 1)
						{
							this.cleanupTimer = this.timeProvider.Timer(this.OnTimer, this.minTime);
						}
					}
				}
			});
		}

		/// <summary>
		/// Pairs a cloned result handle with its expiry time and frozen flag. Dispose releases the
		/// handle.
		/// </summary>
		private class Item : IDisposable
		{
			public DisposeHandle<TResult> Result { get; set; }

			public DateTime ExpireTime { get; set; }
			public bool Frozen { get; set; }

			public void Dispose()
			{
				this.Result.Dispose();
			}
		}
	}

}
