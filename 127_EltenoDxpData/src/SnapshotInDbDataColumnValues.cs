/*
 * Keeps lazily computed statistics for a column whose values live in an external database and are
 * read from a snapshot. Four runtime properties are registered per instance, each with a trigger
 * and a stateless computer: a distinct-values view, a min/max/has-null view, a has-null-only view,
 * and the resulting MinAndMax. Results are built by sending aggregate SQL through
 * ExternalQueryExecutionUtilities.ExecuteViewQuery. HasInvalidRows and ComputeMinAndMax check the
 * cheapest source already at hand (evaluated distinct keys or the evaluated min/max view) before
 * running a new query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formats;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Column values based on snapshot from an external datasource.
	/// </summary>
	[Serializable]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	internal sealed class SnapshotInDbDataColumnValues : InDbDataColumnValues
	{
		#region Relative property names

		/// <summary>
		/// Relative property name container class.
		/// </summary>
		public abstract class PropertyNames : InDbDataColumnValues.PropertyNames
		{
			#region Protected constructors

			// Not to be instantiated by external code.
			protected PropertyNames()
			{
				// Empty
			}

			#endregion
		}

		/// <summary>
		/// Names for the two view-valued runtime properties that only this class registers; they
		/// serve as keys for triggers and computers.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			#region Protected constructors

			protected PrivatePropertyNames()
			{
				// Empty
			}

			#endregion

			public static readonly PropertyName MinMaxColumn = DocumentNode.PropertyNames.CreatePropertyName("MinMaxColumn");
			public static readonly PropertyName HasNullColumn = DocumentNode.PropertyNames.CreatePropertyName("HasNullColumn");
		}

		#endregion

		#region Runtime properties

		/// <summary>
		/// Runtime state is not serialized. It is rebuilt by InitRuntimeProperties in both
		/// constructors and recomputed on demand.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> distinctValuesView;
		[NonSerialized]
		private readonly RuntimeProperty<MinAndMax> minAndMax;
		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> minMaxView;
		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> hasNullView;

		#endregion

		#region Public constructors

		/// <summary>
		/// Constructs a new SnapshotInDbDataColumnValues.
		/// </summary>
		public SnapshotInDbDataColumnValues()
		{
			// The fields are readonly, so they can only be assigned here, through the out
			// parameters.
			InitRuntimeProperties(out this.distinctValuesView, out this.minMaxView, out this.hasNullView, out this.minAndMax);
		}

		private SnapshotInDbDataColumnValues(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The deserialization path must register the runtime properties too, because none of
			// them are restored from the stream.
			InitRuntimeProperties(out this.distinctValuesView, out this.minMaxView, out this.hasNullView, out this.minAndMax);
		}

		#endregion

		/// <inheritdoc/>
		public override bool HasInvalidRows
		{
			get
			{
				// The checks go from cheapest to most expensive: distinct keys that are already
				// valid, then an evaluated min/max view, then the narrower has-null query.
				if (this.IsDistinctKeysMaterialized && this.DistinctKeysSnapshot.IsValid)
				{
					return this.DistinctKeysColumn.InternalRowValues.HasInvalidRows;
				}

				if (this.minMaxView.IsEvaluatedAndValidInLive)
				{
					return GetHasNull(this.minMaxView.Value);
				}

				if (this.SupportsMinMaxMethod)
				{
					// Reading hasNullView.Value may run the single-aggregate has-null query
					// against the external table.
					return GetHasNull(this.hasNullView.Value);
				}

				// If distinct values are unsupported, this reports true without querying.
				// Otherwise it evaluates the distinct keys column.
				return !this.SupportsDistinctValues || this.DistinctKeysColumn.InternalRowValues.HasInvalidRows;
			}
		}

		/// <inheritdoc/>
		public override bool HasValidRows
		{
			get
			{
				// When distinct keys are not materialized, this answers true without running any
				// query.
				return !this.IsDistinctKeysMaterialized || this.DistinctKeysColumn.InternalRowValues.HasValidRows;
			}
		}

		/// <inheritdoc/>
		public override DistinctKeys DistinctKeysSnapshot
		{
			get
			{
				return this.DistinctKeys2;
			}
		}

		/// <inheritdoc />
		public override MinAndMax MinAndMax2
		{
			get
			{
				// Callers must check SupportsMinAndMax first; MinAndMax2 and the min/max
				// materializer delegate both throw otherwise.
				if (!this.SupportsMinAndMax)
					throw ExceptionHelper.NotSupported("Attempt to get min and max from external column not supporting it.");
				return this.minAndMax.Value;
			}
		}

		/// <inheritdoc/>
		public override Func<DataColumnValues, int> GetDistinctKeysMaterializer()
		{
			// Returns null when there is nothing left to materialize. Otherwise the delegate reads
			// DistinctKeysSnapshot.Count on the given snapshot.
			if (this.IsDistinctKeysMaterialized)
				return null;
			return delegate(DataColumnValues snapshot) { return snapshot.DistinctKeysSnapshot.Count; };
		}

		/// <inheritdoc />
		public override Func<DataColumnValues, MinAndMax> GetMinMaxMaterializer()
		{
			// Tests the minAndMax runtime property, not minMaxView, so null is returned only once
			// MinAndMax2 itself is evaluated and valid in live.
			if (this.IsMinMaxViewMaterialized())
			{
				return null;
			}

			return delegate(DataColumnValues snapshot) { return snapshot.MinAndMax2; };
		}

		#region Protected properties

		/// <inheritdoc/>
		protected override ViewHandle DistinctKeysView
		{
			get
			{
				// Reading Value runs ComputeDistinctValuesColumn if the property is not yet
				// evaluated.
				return this.distinctValuesView.Value;
			}
		}

		#endregion

		#region Private static methods

		private static readonly StatelessPropertyComputer<ViewHandle> DistinctValuesColumnComputer =
			new StatelessPropertyComputer<ViewHandle>(ComputeDistinctValuesColumn);

		private static ViewHandle ComputeDistinctValuesColumn(DocumentNode node)
		{
			// The node must sit under a DataColumn in the document tree; the table, log context
			// and operation id come out of CreateDistinctKeyQuery.
			DataColumn column = node.Context.GetAncestor<DataColumn>();
			string sqlQuery = CreateDistinctKeyQuery(node, column, out var table, out var logContext,
				out string operationGuid);

			return ExternalQueryExecutionUtilities.ExecuteViewQuery(operationGuid, sqlQuery, table, logContext, null);
		}

		private static readonly StatelessPropertyComputer<MinAndMax> MinAndMaxComputer =
			new StatelessPropertyComputer<MinAndMax>(ComputeMinAndMax);

		/// <summary>
		/// Computes the min and max of the column associated with <paramref name="node"/>.
		/// </summary>
		static MinAndMax ComputeMinAndMax(DocumentNode node)
		{
			var valuesNode = (SnapshotInDbDataColumnValues) node;

			// An unavailable table yields an empty MinAndMax with null bounds rather than an
			// error.
			if (!valuesNode.DataTable.IsAvailable)
				return new MinAndMax(null, null);

			// Reuses a min/max view that is already evaluated instead of deriving bounds some
			// other way.
			if (valuesNode.minMaxView.IsEvaluatedAndValidInLive)
			{
				var minMaxValues = valuesNode.minMaxView.Value;
				return ComputeMinAndMaxFromMinMaxView(minMaxValues);
			}
			// Computes bounds from the distinct keys when they are already valid, or when the
			// external source offers no Min/Max method.
			if ((valuesNode.IsDistinctKeysMaterialized && valuesNode.DistinctKeysSnapshot.IsValid) ||
				!valuesNode.SupportsMinMaxMethod)
			{
				return valuesNode.ComputeMinAndMaxFromDistinctKeysView();
			}
			Sleep();

			// Reading Value here runs the combined Min/Max/HasNull query if it has not been run
			// yet.
			var materializedStatisticsView = valuesNode.minMaxView.Value;

			return ComputeMinAndMaxFromMinMaxView(materializedStatisticsView);
		}

		private static readonly StatelessPropertyComputer<ViewHandle> MinMaxColumnComputer =
			new StatelessPropertyComputer<ViewHandle>(ComputeMinMaxColumn);

		private static readonly StatelessPropertyComputer<ViewHandle> HasNullColumnComputer =
			new StatelessPropertyComputer<ViewHandle>(ComputeHasNullColumn);

		private static ViewHandle ComputeMinMaxColumn(DocumentNode node)
		{
			// For a column C in table T, this sends "SELECT Min(C) as Min, Max(C) as Max, Max(C IS
			// NULL) as HasNull FROM T".
			return ComputeExternalView(node, "Computing Min and Max Values for {0}", "SELECT Min({0}) as Min, Max({0}) as Max, Max({0} IS NULL) as HasNull");
		}

		private static ViewHandle ComputeHasNullColumn(DocumentNode node)
		{
			// Sends only the has-null aggregate, for example "SELECT Max(C IS NULL) as HasNull
			// FROM T".
			return ComputeExternalView(node, "Checking whether {0} has null values", "SELECT Max({0} IS NULL) as HasNull");
		}

		private static ViewHandle ComputeExternalView(DocumentNode node, string operationFormat, string selectClauseFormat)
		{
			DataColumn column = node.Context.GetAncestor<DataColumn>();
			DataTable table = column.Context.GetAncestor<DataTable>();
			// The escaped qualified name is placed into both the log message and the SQL through
			// {0}.
			string columnName = column.QualifiedName.EscapeQualifiedName();

			IDictionary<string, string> logContext = LogHelper.CreateQueryLogContextFromDocument(Localization.FormatInvariant(operationFormat, columnName), DataManager.GetDocumentPath(node));

			StringBuilder sqlQuery = new StringBuilder();
			sqlQuery.AppendFormat(selectClauseFormat, columnName);
			sqlQuery.Append(" FROM ");
			sqlQuery.Append(table.NameEscapedForExpression);

			// Each call uses a fresh GUID, escaped as an identifier, as its operation id, so two
			// queries never share one.
			return ExternalQueryExecutionUtilities.ExecuteViewQuery(Guid.NewGuid().ToString().EscapeIdentifier(), sqlQuery.ToString(), table, logContext, null);
		}

		private static readonly StatelessDependencyDeclarer DistinctValuesColumnTrigger =
			new StatelessDependencyDeclarer(GetDistinctValuesColumnTrigger);

		private static Trigger GetDistinctValuesColumnTrigger(DocumentNode node)
		{
			// Any change to the column's RowValues invalidates the distinct-values view.
			return Trigger.CreatePropertyTrigger(((SnapshotInDbDataColumnValues)node).DataColumn, DataColumn.PropertyNames.RowValues);
		}

		private static readonly StatelessDependencyDeclarer MinMaxColumnComputerTrigger =
			new StatelessDependencyDeclarer(GetMinMaxColumnComputerTrigger);

		private static Trigger GetMinMaxColumnComputerTrigger(DocumentNode node)
		{
			var snapshot = (SnapshotInDbDataColumnValues)node;
			//The data table row count is dependency as well as it's possible to create min/max values on an empty data table
			//so that the values will not be refreshed when the data table gets populated
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(snapshot.DataColumn, DataColumn.PropertyNames.RowValues), 
				Trigger.CreatePropertyTrigger(snapshot.DataTable, DataTable.PropertyNames.RowCount));
		}

		private static readonly StatelessDependencyDeclarer MinAndMaxTrigger =
			new StatelessDependencyDeclarer(GetMinAndMaxTrigger);

		private static Trigger GetMinAndMaxTrigger(DocumentNode node)
		{
			// MinAndMax2 is recomputed when either the min/max view or DistinctKeys2 changes,
			// which matches the two sources ComputeMinAndMax reads from.
			return Trigger.CreatePropertyTrigger((InDbDataColumnValues)node, PrivatePropertyNames.MinMaxColumn,
				DataColumnValues.PropertyNames.DistinctKeys2);
		}

		#endregion

		#region Private methods

		private MinAndMax ComputeMinAndMaxFromDistinctKeysView()
		{
			// An invalid snapshot turns its error into an error-carrying MinAndMax instead of
			// throwing.
			if (!this.DistinctKeysSnapshot.IsValid)
				return new MinAndMax(this.DistinctKeysSnapshot.Error);
			return this.DistinctKeysSnapshot.FindMinAndMax();
		}

		private void InitRuntimeProperties(out RuntimeProperty<ViewHandle> externalColumnHandleRtp, out RuntimeProperty<ViewHandle> minMaxColumnHandleRtp,
			out RuntimeProperty<ViewHandle> hasNullColumnHandleRtp, out RuntimeProperty<MinAndMax> minAndMaxRtp)
		{
			CreateRuntimeProperty(InDbDataColumnValues.PropertyNames.DistinctKeysColumn, out externalColumnHandleRtp, DistinctValuesColumnTrigger, DistinctValuesColumnComputer);
			CreateRuntimeProperty(PrivatePropertyNames.MinMaxColumn, out minMaxColumnHandleRtp, MinMaxColumnComputerTrigger, MinMaxColumnComputer);
			// The has-null view reuses the min/max trigger, so it also refreshes when RowValues or
			// the table row count changes.
			CreateRuntimeProperty(PrivatePropertyNames.HasNullColumn, out hasNullColumnHandleRtp, MinMaxColumnComputerTrigger, HasNullColumnComputer);
			CreateRuntimeProperty(DataColumnValues.PropertyNames.MinAndMax2, out minAndMaxRtp, MinAndMaxTrigger, MinAndMaxComputer);
		}

		#endregion

		bool IsMinMaxViewMaterialized()
		{
			// Reports whether the minAndMax runtime property, not the view, is evaluated and valid
			// in live.
			return this.minAndMax.IsEvaluatedAndValidInLive;
		}
	}
}
