/*
 * Column values for an in-database column whose distinct keys and min/max are obtained by
 * streaming queries against the external source instead of being computed locally. Two streaming
 * properties hold view handles: one for the distinct keys view and one for a one-row view with
 * Min, Max and HasNull columns. Both start as null and restart when the column's RowValues
 * property changes. While a result is still pending, HasInvalidRows and HasValidRows return true
 * and MinAndMax2 returns a no-result-yet marker. Subscription handles for both streams come from
 * the Subscribe methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// This type was first persisted at version 36; no fields of its own are serialized.
	/// </summary>
	[Serializable]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	internal sealed class StreamingInDbDataColumnValues : InDbDataColumnValues
	{
		#region PropertyNames

		public new abstract class PropertyNames : InDbDataColumnValues.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}
		#endregion

		/// <summary>
		/// Both streaming properties share this trigger and are recomputed when the column's
		/// RowValues changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer RowValuesTrigger = GetRowValuesTrigger;

		private readonly StreamingProperty<ViewHandle, StreamingInDbDataColumnValues> distinctKeysView;
		private readonly StreamingProperty<ViewHandle, StreamingInDbDataColumnValues> minMaxAndHasEmpty;

		public StreamingInDbDataColumnValues()
		{
			InitRuntimeProperties(out distinctKeysView, out minMaxAndHasEmpty);
		}

		private StreamingInDbDataColumnValues(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitRuntimeProperties(out distinctKeysView, out minMaxAndHasEmpty);
		}

		#region Properties
		public override bool HasInvalidRows
		{
			get
			{
				// Materialized distinct keys give an exact answer; otherwise the min/max view is
				// used.
				if (IsDistinctKeysMaterialized)
				{
					return DistinctKeysColumn.InternalRowValues.HasInvalidRows;
				}
				// A pending min/max result is treated as possibly containing invalid rows.
				return minMaxAndHasEmpty.Value == null /* Don't know yet */ || GetHasNull(minMaxAndHasEmpty.Value);
			}
		}

		public override bool HasValidRows
		{
			get
			{
				if (IsDistinctKeysMaterialized)
				{
					return DistinctKeysColumn.InternalRowValues.HasValidRows;
				}
				// Also optimistic while pending: no result yet counts as having valid rows.
				return minMaxAndHasEmpty.Value == null || MinAndMax2.IsValid;
			}
		}

		public override DistinctKeys DistinctKeysSnapshot
		{
			// Disabled to make sure most operations avoids this, and getting the keys of an SQL column could be very expensive.
			get { throw new NotSupportedException(); }
		}

		public override MinAndMax MinAndMax2
		{
			get
			{
				// Throws for columns that cannot provide min and max, before any pending check.
				if (!SupportsMinAndMax)
				{
					throw ExceptionHelper.NotSupported("Attempt to get min and max from external column not supporting it.");
				}
				if (minMaxAndHasEmpty.Value == null)
				{
					return new MinAndMax(new NoResultYetViewHandleError());
				}
				return ComputeMinAndMaxFromMinMaxView(minMaxAndHasEmpty.Value);
			}
		}
		#endregion

		#region KeysCache specific
		protected override ViewHandle DistinctKeysView
		{
			get { return distinctKeysView.Value; }
		}
		#endregion

		#region Property getters
		private static StreamingQueryInitializationResult<ViewHandle> CreateDistinctKeyColumnStreamer(StreamingInDbDataColumnValues dataColumnValues,
		                                                                                               bool triggeredByUser,
		                                                                                               StreamingPropertySink<ViewHandle> streamingPropertySink)
		{
			DataTable statsTable;
			IDictionary<string, string> queryLogContext;
			string documentPath;
			// The null first argument is passed through to CreateDistinctKeyQuery, which also
			// returns the stats table, log context and document path used to run the query.
			string queryExpression = CreateDistinctKeyQuery(null, dataColumnValues.DataColumn, out statsTable, out queryLogContext, out documentPath);
			return ExternalQueryExecutionUtilities.ExecuteStreamingViewQuery(documentPath, queryExpression, statsTable, triggeredByUser,
			                                                                 streamingPropertySink.OnNewValue,
			                                                                 queryLogContext);
		}

		private static StreamingQueryInitializationResult<ViewHandle> CreateMinAndMaxStreamer(StreamingInDbDataColumnValues dataColumnValues, bool triggeredByUser, StreamingPropertySink<ViewHandle> streamingPropertySink)
		{
			var dataColumn = dataColumnValues.DataColumn;
			var table = dataColumn.Context.GetAncestor<DataTable>();

			var escapedColumnName = ExpressionUtilities.EscapeQualifiedName(dataColumn.QualifiedName);
			var logContext = LogHelper.CreateQueryLogContextFromDocument(
					Localization.FormatInvariant("Computing min and max for {0}", escapedColumnName), DataManager.GetDocumentPath(table));

			// One query computes all three values; HasNull is the maximum of the per-row null
			// test, so it is set when at least one row is null.
			string query =
				Localization.FormatInvariant("SELECT Min({0}) as Min, Max({0}) as Max, Max({0} IS NULL) as HasNull FROM {1}",
				                             escapedColumnName, table.NameEscapedForExpression);

			// A new GUID, escaped as an identifier, is passed where the distinct-key streamer
			// passes the document path.
			return ExternalQueryExecutionUtilities.ExecuteStreamingViewQuery(ExpressionUtilities.EscapeIdentifier(Guid.NewGuid().ToString()),
			                                                                 query, table, triggeredByUser,
			                                                                 streamingPropertySink.OnNewValue,
			                                                                 logContext);
		}

		private static Trigger GetRowValuesTrigger(DocumentNode node)
		{
			var dataColumn = ((StreamingInDbDataColumnValues)node).DataColumn;
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.RowValues);
		}

		protected override StreamingSubscriptionHandle SubscribeToDistinctKeysCore()
		{
			return distinctKeysView.Subscribe();
		}

		public override StreamingSubscriptionHandle SubscribeToMinAndMax()
		{
			return minMaxAndHasEmpty.Subscribe();
		}

		/// <summary>
		/// With useMinAndMax the min/max view decides, and a pending result counts as true;
		/// otherwise DistinctKeys2 decides, and a null key set also counts as true.
		/// </summary>
		public override bool GetHasInvalidRows(bool useMinAndMax)
		{
			if (useMinAndMax)
			{
				return minMaxAndHasEmpty.Value == null || GetHasNull(minMaxAndHasEmpty.Value);
			}

			var keys = DistinctKeys2;
			return keys == null ? true : keys.HasEmptyValues;
		}
		#endregion

		#region Non-public members
		private void InitRuntimeProperties(out StreamingProperty<ViewHandle, StreamingInDbDataColumnValues> distinctKeysColumn,
		                                   out StreamingProperty<ViewHandle, StreamingInDbDataColumnValues> minMaxAndHasEmpty)
		{
			// Both properties start with a null handle, which the getters above treat as no result
			// yet.
			CreateStreamingProperty(PropertyNames.DistinctKeysColumn, out distinctKeysColumn, (ViewHandle)null, CreateDistinctKeyColumnStreamer, RowValuesTrigger);
			CreateStreamingProperty(PropertyNames.MinAndMax2, out minMaxAndHasEmpty, (ViewHandle)null, CreateMinAndMaxStreamer, RowValuesTrigger);

		}
		#endregion
	}
}
