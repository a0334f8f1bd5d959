using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A runtime property value shared between sessions, followed in the mux by a value computed
	/// after a streaming transaction closed its span.
	/// </summary>
	public class SharedRuntimePropertyValueTests
	{
		/// <summary>
		/// The owner of the value the mux inserts; the lookup only asks it for its transient context.
		/// </summary>
		private sealed class Owner : IRuntimePropertyValueOwner<string>
		{
			public RuntimePropertyMultiplexor<string> Mux => null;
			public IRuntimePropertyMultiplexorLockObject<string> LockObject => null;
			public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext => null;
			public int FirstGenerationOfParentHole => -1;

			public void OnRuntimePropertyValueInvalidationStateChanged(int lastGenerationForRuntimePropertyValue, bool isValidInLiveIgnoringStreaming,
				ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) => throw new NotSupportedException();
			public void Remove(RuntimePropertyValue<string> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) => throw new NotSupportedException();
			public void RemoveDueToException(RuntimePropertyValue<string> runtimePropertyValue, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState) => throw new NotSupportedException();
			public RuntimePropertyTransientTransactionHole<string> Migrate(ILimitationSource limitationSource, ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext,
				int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, ref RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState,
				NonSharedRuntimePropertyValue<string> runtimePropertyValue, out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan) => throw new NotSupportedException();
		}

		[Fact]
		public void AValueAfterASpanClosedByStreamingIsValidIgnoringStreamingFromTheSharedValuesStart()
		{
			// The mux is read inside a snapshot read of a document, under its session overrides.
			SharedDocumentTests.WithDocument(manager =>
			{
				using (var snapshot = Snapshot<NoteDocument>.Create(manager.Document))
				{
					snapshot.Read(_ =>
					{
						// Computed in generation 1 and valid from there; a streaming transaction in
						// generation 5 closes its span at 4.
						var shared = new SharedRuntimePropertyValue<string>(1, null, 1, "value", new SharedComponentFactory(true));
						RuntimePropertyValueOverride valueOverride = SessionOverrides.CurrentOverrides.RuntimePropertyValueOverrideMapping
							.GetOrAdd(shared, __ => new RuntimePropertyValueOverride());
						shared.CloseValiditySpanDueToModificationInLive(InvalidationLevel.NotValidInLive, null, 5, true, valueOverride,
							out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown, out IDocumentNode subTree, out int firstValidGeneration,
							out bool invalidated, out bool invalidatedIfStreamingIsIgnored);
						Assert.True(invalidated);

						RuntimePropertyValue<string>[] values = { shared };
						RuntimePropertyValueArray.LookupOrInsertRuntimePropertyValue(ref values, 6, 1, 1, int.MaxValue, 0, 5, new Owner(),
							out RuntimePropertyValue<string> found, out NonSharedRuntimePropertyValue<string> inserted, out RuntimePropertyValueValidity validity);

						Assert.Null(found);
						// Only streaming ended the shared value's span, so ignoring streaming nothing
						// has changed since generation 1.
						Assert.Equal(1, inserted.FirstGenerationIgnoringStreaming);
					});
				}
			});
		}
	}
}
