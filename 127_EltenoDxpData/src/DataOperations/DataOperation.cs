using System;
using System.Linq;
using System.Collections.Generic;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a single logical step of a data transformation process.
	/// </summary>
	/// <remarks>
	/// <para>Information on a <see cref="DataOperation"/> is accessed using the <see cref="O:Elteno.Dxp.Data.DataTable.TryGetOperation"/> methods.</para>
	/// </remarks>
	[ApiVersion("7.10.0")]
	public abstract class DataOperation
	{
		/// <summary>
		/// Every operation wraps exactly one producer; the refresh, embed and frozen checks below
		/// all reach the owning DataTable through this producer's context.
		/// </summary>
		private readonly DataColumnProducer producer;
		
		/// <summary>
		/// Gets the name to use when identifying the data operation in the user interface. In a language other than English, the user can have difficulty filtering on this value and should therefore only be used for display.
		/// </summary>
		[ApiVersion("7.10.0")]
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets the inputs; that is, any operations that are referenced directly by this operation.
		/// </summary>
		[ApiVersion("7.10.0")]
		public abstract IReadOnlyList<DataOperation> Inputs  { get; }
		
		/// <summary>
		/// Each concrete operation dispatches to its own Visit overload, so adding a new subclass
		/// needs a matching visitor method.
		/// </summary>
		internal abstract T Accept<T>(IDataOperationVisitor<T> visitor);

		[Protected]
		internal DataOperation(DataColumnProducer producer)
		{
			this.producer = producer;
		}

		internal static string IsTopEmbeddedExceptionMessage => "Not possible since the owning DataTable is stored embedded in the analysis.";

		internal static string CanProducerPathBeRefreshedExceptionMessage => "It is not possible to refresh the direct path from this operation to the last operation.";

		internal static string SourceCannotBeRefreshedExceptionMessage => "Not possible since the source cannot be refreshed.";

		internal static string SourceCannotBeRefreshedDueToStoredDataExceptionMessage => "Not possible since an operation with DataLoadingBehavior set to Stored will not be refreshed.";

		/// <summary>
		/// Gets or sets the DataLoadingBehavior for the data operation. This controls which type of fallback behavior is used when the source data is unavailable according to the <see cref="DataLoadingBehavior"/> enumeration.
		/// </summary>
		[ApiVersion("7.10.0")]
		public virtual DataLoadingBehavior DataLoadingBehavior
		{
			// The base class supports no loading behavior; only subclasses that override both the
			// getter and the setter take part.
			get => DataLoadingBehavior.NotApplicable;
			[ApiVersion("7.10.0")]
			set => throw ExceptionHelper.InvalidOperation("Cannot set DataLoadingBehavior for DataOperation of type '{0}'.", GetType().Name);
		}

		internal DataColumnProducer Producer
		{
			get
			{
				return producer;
			}
		}

		/// <summary>
		/// Yields nothing here, in line with CanSetDataLoadingBehavior returning false for the base
		/// class.
		/// </summary>
		internal virtual IEnumerable<DataLoadingBehavior> GetSupportedDataLoadingBehaviors()
		{
			yield break;
		}

		/// <summary>
		/// Gets whether <paramref name="behavior"/> is supported.
		/// </summary>
		[ApiVersion("7.10.0")]
		public virtual bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
		{
			return false;
		}

		/// <summary>
		/// Retrieves the signatures of the data for this operation.
		/// </summary>
		/// <param name="outputSignatures">When this method returns, contains the signatures of the data for this operation. Null if the data for this operation has not been fetched.</param>
		/// <returns><see langword="true"/> if the data for this operation has been fetched; otherwise, <see langword="false"/>.</returns>
		[ApiVersion("7.10.0")]
		public bool TryGetOutputSignatures(out IReadOnlyList<DataColumnSignature> outputSignatures)
		{
			// Without fetched data there are no columns to describe, so the out value is null
			// rather than an empty list.
			if (!this.producer.HasData)
			{
				outputSignatures = null;
				return false;
			}

			// The signatures are snapshotted into a new read-only list, so later changes to the
			// producer do not change the returned list.
			outputSignatures = this.producer.Select(c => new DataColumnSignature(c)).ToList().AsReadOnly();
			return true;
		}

		/// <summary>
		/// Gets whether this operation can be reloaded.
		/// </summary>
		[ApiVersion("10.1.0")]
		public bool CanReload()
		{
			// A null or empty reason means allowed; CanReload and Reload share this one check so
			// they cannot disagree.
			return string.IsNullOrEmpty(this.ReloadNotAllowedReason());
		}

		/// <summary>
		/// Reloads the data for this specific operation.
		/// </summary>
		/// <remarks>
		/// <para>This method only reloads the data for this specific operation (see <see cref="DataOperation"/>).
		/// To reload the data for its transitive parent operations, use the <see cref="DataTable.Refresh"/> overload that takes a <see cref="RefreshSettings"/> instance instead.</para>
		/// <para>Only non-source operations and operations that hasn't been stored embedded can be reloaded.</para>
		/// <para>For performance reasons only small truncated samples of the new data is available in this analysis until the entire dataset has been refreshed.</para>
		/// <para>For operations with concept of prompting (like data sources) this is done with the PromptService in the <see cref="T:Elteno.Dxp.Framework.DocumentModel.ProcessExecutionContext"/></para>.
		/// </remarks>
		/// <exception cref="InvalidOperationException">Thrown if this operation cannot be reloaded. Use <see cref="CanReload"/> to check beforehand.</exception>
		[ApiVersion("10.1.0")]
		public void Reload()
		{
			string reason = this.ReloadNotAllowedReason();
			if (!string.IsNullOrEmpty(reason))
			{
				throw new InvalidOperationException(reason);
			}
			
			// Every flag is false and the guid set is empty, so only the prompt and document
			// services taken from the producer's context shape this load.
			var loadSettings = new DataLoadSettings(false, false,
				false, producer.Context.GetService<IDocumentManager>(), producer.Context.GetService<PromptService>(), producer.Context.GetService<IPromptUserService>(),
				false, new HashSet<Guid>(), false);
			this.ReloadCore(loadSettings);
		}

		[Protected]
		internal virtual void ReloadCore(DataLoadSettings loadSettings)
		{
			// The predicate matches only this producer, so the table refresh reloads just this
			// operation and not its parents.
			producer.Context.GetAncestor<DataTable>().Refresh(false, dcp => dcp == producer, true, loadSettings);
		}
		
		[Protected]
		internal virtual string ReloadNotAllowedReason()
		{
			// The checks run in order and the first failing one gives the reason; an operation
			// with any input counts as a non-source step.
			if (Inputs.Count > 0)
				return "Non-source operations cannot be reloaded.";
			if (IsTopEmbedded(producer))
				return IsTopEmbeddedExceptionMessage;
			if (!CanProducerPathBeRefreshed(producer))
				return CanProducerPathBeRefreshedExceptionMessage;
			// A null result means the reload is allowed.
			return producer.IsRefreshable(true) ? null : "The data for this operation cannot be reloaded.";
		}

		/// <summary>
		/// Applies the edit through the structural overview handler and answers each prompt it
		/// yields. When no prompt service exists or prompting is not allowed, the requests are
		/// iterated but left unanswered.
		/// </summary>
		[Protected]
		internal static void EditAndRefreshSynchronously<T>(T producer, Func<T, DataLoadSettings, IEnumerable<PromptRequest>> editOperation, bool refreshProducer)
			where T : DataColumnProducer
		{
			var doc = producer.Context.GetAncestor<DataTable>();
			var promptService = producer.Context.GetService<PromptService>();
			foreach (var promptRequest in StructuralOverviewEditHandler.EditSingleProducerCore(doc, producer, editOperation, refreshProducer))
			{
				if (promptService != null && promptService.IsPromptingAllowed)
				{
					promptRequest.PromptResult = promptService.Prompt(promptRequest.PromptModel);
					// Throws when the user's answer is not acceptable, which stops the remaining
					// requests from being handled.
					promptRequest.ValidateAndThrowExceptionIfNecessary();
				}
			}
		}
		
		/// <summary>
		/// Maps one to one onto caching behavior, AlwaysNewData to Linked, NewDataWhenPossible to
		/// Cached and StoredData to Embedded. NotApplicable has no mapping and throws.
		/// </summary>
		internal static DataCachingBehavior DataLoadingBehaviorToDataCachingBehavior(DataLoadingBehavior behavior)
		{
			switch (behavior)
			{
				case DataLoadingBehavior.AlwaysNewData:
					return DataCachingBehavior.Linked;
				case DataLoadingBehavior.NewDataWhenPossible:
					return DataCachingBehavior.Cached;
				case DataLoadingBehavior.StoredData:
					return DataCachingBehavior.Embedded;
				default:
					throw new ArgumentOutOfRangeException("behavior", behavior.ToString(), null);
			}
		}
		
		/// <summary>
		/// The inverse of the method above; any other caching value throws.
		/// </summary>
		internal static DataLoadingBehavior DataCachingBehaviorToDataLoadingBehavior(DataCachingBehavior behavior)
		{
			switch (behavior)
			{
				case DataCachingBehavior.Linked:
					return DataLoadingBehavior.AlwaysNewData;
				case DataCachingBehavior.Cached:
					return DataLoadingBehavior.NewDataWhenPossible;
				case DataCachingBehavior.Embedded:
					return DataLoadingBehavior.StoredData;
				default:
					throw new ArgumentOutOfRangeException("behavior", behavior.ToString(), null);
			}
		}

		internal static bool CanProducerPathBeRefreshed(DataColumnProducer producer)
		{
			return producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer);
		}

		internal static bool IsTopEmbedded(DataColumnProducer producer)
		{
			return producer.Context.GetAncestor<DataTable>().EmbedAllSourceData();
		}
		
		/// <summary>
		/// Shared logic for the three operation types that implement IHasTransformations.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static class HasTransformationsCommon
		{
			internal static bool CanReplaceTransformations(DataColumnProducer producer)
			{
				return string.IsNullOrEmpty(ReplaceTransformationsNotAllowedReason(producer));
			}

			internal static void ThrowIfNotCanReplaceTransformations(DataColumnProducer producer)
			{
				var reason = ReplaceTransformationsNotAllowedReason(producer);
				if (!string.IsNullOrEmpty(reason))
				{
					throw new InvalidOperationException(reason);
				}
			}

			/// <summary>
			/// Source (leaf) producers must be refreshable both with and without stored data. The
			/// stricter false check comes second, so stored data gets its own message.
			/// </summary>
			internal static string ReplaceTransformationsNotAllowedReason(DataColumnProducer producer)
			{
				if (DataOperation.IsTopEmbedded(producer))
					return IsTopEmbeddedExceptionMessage;
				if (producer.IsLeafProducer)
				{
					if (!producer.IsRefreshable(true))
						return SourceCannotBeRefreshedExceptionMessage;
					if (!producer.IsRefreshable(false))
						return SourceCannotBeRefreshedDueToStoredDataExceptionMessage;
				}
				if (!DataOperation.CanProducerPathBeRefreshed(producer))
					return CanProducerPathBeRefreshedExceptionMessage;
				return null;
			}
		}

		[DoNotUseOutsideAssembly]
		internal static class HasDataLoadingBehaviorCommon
		{
			internal static bool CanSetDataLoadingBehavior(DataColumnProducer producer, DataLoadingBehavior behavior)
			{
				return string.IsNullOrEmpty(SetDataLoadingBehaviorNotAllowedReason(producer, behavior));
			}

			/// <summary>
			/// Reports NotApplicable whenever the table embeds all source data or the producer
			/// feeds a frozen column, because setting a behavior is refused in both cases.
			/// </summary>
			internal static DataLoadingBehavior GetDataLoadingBehavior(DataColumnProducer producer)
			{
				return IsTopEmbedded(producer) || IsBeforeFrozen(producer) ? 
					DataLoadingBehavior.NotApplicable : DataCachingBehaviorToDataLoadingBehavior(producer.CachingBehavior);
			}
			
			internal static void SetDataLoadingBehavior(DataColumnProducer producer, DataLoadingBehavior behavior)
			{
				var reason = SetDataLoadingBehaviorNotAllowedReason(producer, behavior);
				if (!string.IsNullOrEmpty(reason))
				{
					throw new InvalidOperationException(reason);
				}
				
				producer.CachingBehavior = DataLoadingBehaviorToDataCachingBehavior(behavior);
			}
			
			private static string SetDataLoadingBehaviorNotAllowedReason(DataColumnProducer producer, DataLoadingBehavior behavior)
			{
				// NotApplicable is only a reported state and has no caching counterpart, so it is
				// rejected before it reaches the conversion.
				if (behavior == DataLoadingBehavior.NotApplicable)
					return "Cannot set DataLoadingBehavior to NotApplicable.";
				if (IsTopEmbedded(producer))
					return IsTopEmbeddedExceptionMessage;
				if (IsBeforeFrozen(producer))
					return "Not possible since this DataOperation was added before a FreezeColumnOperation.";
				return !producer.CanSetCachingBehavior(DataLoadingBehaviorToDataCachingBehavior(behavior)) ? "Cannot set DataLoadingBehavior to " + behavior.ToString() + "." : null;
			}
			
			private static bool IsBeforeFrozen(DataColumnProducer producer)
			{
				// Searches every frozen child of the table's top producer, so the cost grows with
				// the size of the data history.
				return producer.Context.GetAncestor<DataTable>().Producer.GetAllFrozenChildren().Contains(producer);
			}
		}

		[DoNotUseOutsideAssembly]
		internal static class DataOnDemandCommon
		{
			/// <summary>
			/// Drives the producer's synchronous refresh, answering each prompt request in the same
			/// way as EditAndRefreshSynchronously.
			/// </summary>
			internal static void RefreshSynchronously(DataOnDemandColumnProducer producer, DataLoadSettings loadSettings)
			{
				foreach (var promptRequest in producer.RefreshSynchronously(loadSettings))
				{
					if (loadSettings.PromptService != null && loadSettings.PromptService.IsPromptingAllowed)
					{
						promptRequest.PromptResult = loadSettings.PromptService.Prompt(promptRequest.PromptModel);
						promptRequest.ValidateAndThrowExceptionIfNecessary();
					}
				}
			}
		}
	}
}
