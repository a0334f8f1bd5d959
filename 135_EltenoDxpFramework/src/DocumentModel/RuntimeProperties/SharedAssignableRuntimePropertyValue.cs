using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
    /// <summary>
    /// A shared assignable runtime property value, i.e. one that is used by all document sessions, always accessible to all documents and on which the validity span can be closed exactly once.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SharedAssignableRuntimePropertyValue<T> : AssignableRuntimePropertyValue<T>, ISharedAssignableRuntimePropertyValue
    {
		/// <summary>
		/// Creates a new shared assignable runtime property value.
		/// </summary>
		/// <param name="firstGeneration">First generation when this runtime property is valid.</param>
		/// <param name="value">Value of the runtime property.</param>
		public SharedAssignableRuntimePropertyValue(int firstGeneration, int firstGenerationIgnoringStreaming, T value)
			: base(value, firstGeneration, firstGenerationIgnoringStreaming)
		{
		}

		/// <summary>
		/// Creates a new shared assignable runtime property value.
		/// </summary>
		/// <param name="nonSharedAssignableRuntimePropertyValue">The non-shared assignable runtime property value to create a new one from, used when sharing non-shared components.</param>
		public SharedAssignableRuntimePropertyValue(NonSharedAssignableRuntimePropertyValue<T> nonSharedAssignableRuntimePropertyValue)
			: base(nonSharedAssignableRuntimePropertyValue)
		{
		}

		/// <summary>
		/// Gets the state for invalidation, identifying whether the value has been invalidated and the last generation, if there is any.
		/// </summary>
		/// <param name="lastGeneration">The last generation, int.MaxValue if not invalidated.</param>
		/// <param name="isLastGenerationLimitedByStreaming">Whether the last generation is limited by streaming or not.</param>
		/// <param name="mostRecentGenerationAffectedByUser">The most recent generation affected by the user.</param>
		protected override void GetInvalidationState(out int lastGeneration, out bool isLastGenerationLimitedByStreaming, out int mostRecentGenerationAffectedByUser)
		{
			// The override exists only after CloseValiditySpan has run in the current session's
			// overrides, so if it is missing the span is still open.
			AssignableRuntimePropertyValueOverride invalidationState;
            if (SessionOverrides.CurrentOverrides.AssignableRuntimePropertyValueOverrideMapping.TryGetValue(this, out invalidationState))
            {
				isLastGenerationLimitedByStreaming = invalidationState.IsLastGenerationLimitedByStreaming;
				mostRecentGenerationAffectedByUser = invalidationState.AssignableRuntimePropertyUserModificationManager.MostRecentGenerationAffectedByUser;
				lastGeneration = invalidationState.LastGeneration;
            }
            else
            {
                // With no override the value is still valid in live: an unbounded span and no user
                // generation recorded.
                lastGeneration = int.MaxValue;
				mostRecentGenerationAffectedByUser = 0;
				isLastGenerationLimitedByStreaming = false;
			}
        }

		/// <summary>
		/// Disposes of any unmanaged code, only to be called when no documents use the property value.
		/// </summary>
		public override void Dispose()
        {
			// Disposal is allowed only after the span was closed; TryRemove also drops the
			// override from the current session mapping.
			AssignableRuntimePropertyValueOverride invalidationState;
            if (!SessionOverrides.CurrentOverrides.AssignableRuntimePropertyValueOverrideMapping.TryRemove(this, out invalidationState))
            {
                // Failing here means no override was registered, so the span was never closed in
                // the current session.
                throw ExceptionHelper.InvalidOperation("Attempt to dispose an assignable run time property value which has an open validity span.");
            }
        }

		/// <summary>
		/// Creates a new, thread safe, component from this component and the shared component set. Non-shared ancestors are replaced
		/// with new instances of the same type, which is the responsibility of the sub-class.
		/// </summary>
		/// <param name="sharedComponentFactory">The factory that provides shared components.</param>
		/// <returns>A new non-shared component.</returns>
		public override ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
		{
			// Every shared instance goes back to a new non-shared copy; the shared factory is not
			// used.
			return new NonSharedAssignableRuntimePropertyValue<T>(this);
		}

		/// <summary>
		/// Shares the component, i.e. creates a new, thread safe, version of this component having
		/// no root, where components that are not thread safe are replaced with a new instance of their
		/// thread safe counter-parts. Note: the object has to register itself in the shared component
		/// set.
		/// </summary>
		/// <param name="sharedComponentFactory">The factory that provides shared components.</param>
		/// <returns>A new shared component.</returns>
		public override ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			// This class is not supposed to be instantiated except from a Non-Shared Assignable Runtime Property Value
			throw ExceptionHelper.InvalidOperation("Attempt to share a shared {0}", GetType());
		}

		/// <summary>
		/// Closes the validity span of the shared runtime property value, meaning that the value will have an invalidation level in the snapshots after the closure.
		/// </summary>
		/// <param name="previousGeneration">Generation of the last valid value.</param>
		/// <param name="isStreamingTransaction">Whether the transaction premiering the next value is a streaming one or not.</param>
		/// <param name="assignableRuntimePropertyUserModificationManager">The assignable runtime property user modification manager to share by the override for the closed validity span.</param>
		protected override void CloseValiditySpan(int previousGeneration, bool isStreamingTransaction, AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager)
		{
			// The override carries the closure data, so adding it is the single write that closes
			// the span.
			AssignableRuntimePropertyValueOverride invalidationState = new AssignableRuntimePropertyValueOverride(previousGeneration, isStreamingTransaction, assignableRuntimePropertyUserModificationManager);
            // TryAdd succeeds only once per value in the current session's mapping, which is how
            // the close is kept to exactly once.
            if (!SessionOverrides.CurrentOverrides.AssignableRuntimePropertyValueOverrideMapping.TryAdd(this, invalidationState))
            {
                throw ExceptionHelper.InvalidOperation("Attempt to close validity span twice.");
            }
        }
    }
}
