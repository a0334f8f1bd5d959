/*
 * Keeps the relation key values of a translated partial selection current by running a streaming
 * query against the original table, but only when that table streams continuously. Both
 * constructors create the streaming property relationColumnValues. Its streamer builds a CREATE
 * VIEW query over the relation keys, type-checks it and hands it to external streaming execution.
 * New results reach the property through the sink, and the Selection event relay fires whenever
 * that property changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a translation of a partial selection in a table.
	/// </summary>
	[Serializable]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[DoNotUseOutsideAssembly]
	sealed class StreamingTranslatedPartialSelection : TranslatedPartialSelection
	{
		/// <summary>
		/// May hold null. Each reader in this class checks for null before translating values or
		/// claiming live validity.
		/// </summary>
		readonly StreamingProperty<ViewHandle, StreamingTranslatedPartialSelection> relationColumnValues;

		public StreamingTranslatedPartialSelection(PartialSelection selection, DataRelation relation)
			: base(selection, relation)
		{
			InitializeRuntimeProperties(out relationColumnValues);
		}

		private StreamingTranslatedPartialSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitializeRuntimeProperties(out relationColumnValues);
		}

		public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
		{
			base.SubscribeToStreamingData(handles);

			// The relation value stream handle is appended after the base handles, so one list
			// holds every subscription for the node.
			handles.Add(relationColumnValues.Subscribe());
		}

		public override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			return relationColumnValues.Subscribe();
		}

		internal override bool DependsOnStreamingData()
		{
			// An empty selection reports no dependency on streaming data; every other selection
			// reports one.
			if (this.Selection.IsEmpty())
			{
				return false;
			}
			return true;
		}

		protected override IEnumerable<IList<DataValue>> GetRelationColumnValues()
		{
			var query = relationColumnValues.Value;
			// With no streamed view yet, this returns null rather than an empty sequence.
			if (query == null) return null;
			return GetRelationColumnValues(query);
		}

		public override bool TryGetSelectionValidInLive(out Selection selection)
		{
			if (base.TryGetSelectionValidInLive(out selection))
			{
				return true;
			}
			// Once a streamed view exists, the computed Selection counts as valid in live even
			// when the base could not supply one.
			if (relationColumnValues.Value != null)
			{
				selection = Selection;
				return true;
			}
			selection = null;
			return false;
		}

		#region Calculates RelationColumnValues
		static StreamingQueryInitializationResult<ViewHandle> CreateRelationColumnValuesStreamer(StreamingTranslatedPartialSelection thisNode, bool triggeredByUser, StreamingPropertySink<ViewHandle> streamingPropertySink)
		{
			DataTable originalTable = thisNode.OriginalSelection.Table;

			// Originals that do not stream continuously get a not-applicable result, so no
			// streaming query is started for them.
			if (!originalTable.IsContinuousStreaming)
			{
				return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
			}
			
			DataTable translatedTable = thisNode.Table;
			string fromKeyName, toKeyName;
			var typeCheckContext = thisNode.Relation.CreateTypeCheckContext(translatedTable, originalTable, out fromKeyName, out toKeyName);

			string query;
			using (var disposableTemporaryColumnWrappers = new DisposableCollection())
			{
				query = thisNode.GetRelationColumnValuesQuery(toKeyName, disposableTemporaryColumnWrappers, null);
				// The wrapper callback is null, so no additional columns get registered with the
				// type check. Any wrapper the query builder still creates is rejected instead of
				// being silently dropped.
				if (disposableTemporaryColumnWrappers.Count != 0)
				{
					throw ExceptionHelper.InvalidOperation("Can't have temporary columns in the streaming query.");
				}
			}

			var viewExpression = CreateViewExpressionParsed.Create(
				"CREATE VIEW __SelectionTranslationValues__ AS " + query)
				.CreateTypecheckedExpression(typeCheckContext, toKeyName);

			var dataManager = translatedTable.Context.GetService<DataManager>();
			string query_label = Localization.FormatInvariant("{0}->{1}", toKeyName, fromKeyName);
			var data = Access.LogHelper.CreateQueryLogContextFromDocument(
				Localization.FormatInvariant("Calculating Selection Translation Tuples for {0}", query_label),
				DataManager.GetDocumentPath(dataManager));
			// Each streamed result is pushed into the property through the sink's OnNewValue. The
			// log context labels the query as toKey->fromKey.
			return Access.QueryExecution.ExternalQueryExecutionUtilities.ExecuteStreamingQuery(dataManager, viewExpression, triggeredByUser, streamingPropertySink.OnNewValue, data);
		}
		#endregion

		void InitializeRuntimeProperties(out StreamingProperty<ViewHandle,StreamingTranslatedPartialSelection> relationColumnValues)
		{
			CreateStreamingProperty(TranslatedPartialSelection.PropertyNames.RelationColumnValues, out relationColumnValues,
				null, CreateRelationColumnValuesStreamer, RelationColumnValuesTrigger_);
		}

		protected override Trigger CreateSelectionEventRelayTrigger()
		{
			// Selection change events follow the RelationColumnValues property directly, so each
			// new streamed view is announced as a selection change.
			return Trigger.CreatePropertyTrigger(this, TranslatedPartialSelection.PropertyNames.RelationColumnValues);
		}
	}
}
