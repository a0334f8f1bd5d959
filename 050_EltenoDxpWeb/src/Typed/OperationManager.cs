using System;
using System.Collections.Concurrent;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Typed
{
	internal sealed partial class TypedWebViewHandler
	{
		/// <summary>
		/// Keeps track of all operations. Each operation needs a key, which serves to identify a particular service operation.
		/// This key must be unique for ephemeral operations - that is, operation that don't have a specific generation attached
		/// to it. This is because ephemeral operations are stored in a way that doesn't allow for generations, i.e.
		/// ephemeralOperations. The other way ("proper" operations with generation), we store them in managedOperations, which
		/// keeps track of a sequence of operations for a specific key, ensuring that two operations for the same key
		/// isn't running concurrently. The first (or, its start callback) call in Start() gets to run and the second call
		/// waits for it to finish (or be cancelled) and then starts its operation.
		/// </summary>
		sealed class OperationManager
		{
			// These manage multiple incoming operations with the same key. It will only keep one instance of a Operation class at any time.
			// If an operation starts with a given key, the following operation with the same key will wait for the first to complete before
			// starting, and any operation that started earlier, will be cancelled to avoid "old" generations. Similarly, any operation that
			// comes into the Start() method after an already running operation, with a "lower" generation, will, after the first operation
			// is completed/cancelled, not start. This ensures that old generations are never started.
			readonly ConcurrentDictionary<string, ManagedOperation> managedOperations = new ConcurrentDictionary<string, ManagedOperation>();

			// These hold operations without a generation. Their keys must be unique, so they are only stored while running, such that
			// they can be cancelled, and removed again when disposed.
			readonly ConcurrentDictionary<string, Operation> ephemeralOperations = new ConcurrentDictionary<string, Operation>();

			/// <summary>
			/// Cancels the single operation running for the given key. Only ephemeral operations are guaranteed to be cancellable.
			/// See also <see cref="Start"/> and <see cref="Operation"/>.
			/// </summary>
			public bool Cancel(string key)
			{
				// Ephemeral keys are checked first; a key present in both maps cancels only the
				// ephemeral operation.
				if (ephemeralOperations.TryGetValue(key, out var ephemeralOperation))
				{
					ephemeralOperation.Cancel();
					return true;
				}

				if (managedOperations.TryGetValue(key, out var managedOperation))
				{
					// This cancels only the operation currently running for the key; callers still
					// waiting are unaffected.
					managedOperation.Cancel();
					return true;
				}

				return false;
			}

			/// <summary>
			/// Starts an operation with the given key. If <paramref name="generation"/> is given, only a single operation may be
			/// running for a key at any given time, so if a previous operation is running with the same key (<seealso cref="ManagedOperation.Start"/>),
			/// it is cancelled and this method waits for it to complete - and starts the new operation afterwards. An operation
			/// with an older generation than the latest started one is not allowed to start, as this means that the results
			/// are stale; in that case an <see cref="OperationCanceledException"/> is thrown.
			/// Without a generation, the key must be unique among the running operations.
			/// The returned operation must be disposed after using it to allow for the next operation to begin.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <param name="generation">The generation, which can be expected to always increase for each added operation with the same key. Can be <c>null</c>.</param>
			/// <returns>An operation</returns>
			public Operation Start(string key, int? generation)
			{
				if (generation == null)
				{
					// Removal on dispose frees the key so a later call without a generation can
					// reuse it.
					var ephemeralOperation = new Operation(onDisposed: () => _ = ephemeralOperations.TryRemove(key, out _));

					var added = ephemeralOperations.TryAdd(key, ephemeralOperation);
					// A second call without a generation that reuses a running key fails
					// validation instead of waiting.
					Robustness.Validate(added, "Operation key must be unique unless a generation is specified.");
					return ephemeralOperation;
				}

				// The ManagedOperation for a key is never removed, so later generations are
				// compared with the latest one started.
				var managedOperation = managedOperations.GetOrAdd(key, _ => new ManagedOperation());
				// A null result means a newer generation has already started for this key.
				return managedOperation.Start(generation.Value) ?? throw new OperationCanceledException("Attempt to start operation for an old generation.");
			}
		}
	}
}
