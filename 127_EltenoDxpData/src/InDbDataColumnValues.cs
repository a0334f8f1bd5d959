using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Abstract class that implements logic for querying the DB-system
	/// for distinct values and min and max values. Designed so that the methods
	/// can be overridden by subclasses that do not support certain queries.
	/// </summary>
	[Serializable]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	abstract class InDbDataColumnValues : DataColumnValues {
		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> sortedExternalDistinctValues;
		private readonly RuntimeProperty<ViewHandle> valuesAndLabelsView;

		/// <summary>
		/// A query that retrieves the distinct keys as well as the distinct values.
		/// If no key is specified the key is the same as the value.
		/// Always combined with label columns even if there are none.
		/// Must provide values that are sorted according to the rules defined
		/// in Elteno <see cref="Comparer"/>. Does not need to check if the query
		/// is supported, otherwise <see cref="SupportsDistinctValues"/> should return false.
		/// </summary>
		protected abstract ViewHandle DistinctKeysView { get; }

		/// <summary>
		/// For derived type serialization
		/// </summary>
		protected InDbDataColumnValues() {
			InitRuntimeNodes(out sortedExternalDistinctValues, out this.valuesAndLabelsView);
		}

		/// <summary>
		/// For derived deserialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected InDbDataColumnValues(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			InitRuntimeNodes(out sortedExternalDistinctValues, out this.valuesAndLabelsView);
		}

		/// <summary>
		/// Always external.
		/// </summary>
		public override bool IsExternal {
			get { return true; }
		}

		/// <summary>
		/// May be set by subclasses using the property "SupportsDistinctValuesQuery" set to false
		/// that the column does not support distinct value queries.
		/// </summary>
		public override bool SupportsDistinctValues {
			get {
				string suppportsDistinctQuery;
				bool result;
				// The property must hold a string that parses as a boolean; a missing property or
				// unparsable text falls back to true.
				if(TryGetProperty<string>("SupportsDistinctValuesQuery", out suppportsDistinctQuery) && bool.TryParse(suppportsDistinctQuery, out result)) {
					return result;
				}
				return true;
			}
		}

		public override bool UseSortOrderDefinedByExternalSystem {
			get {
				object cubeEntityType;
				if(DataType == DataType.String && TryGetProperty("EltenoCubeEntityType", out cubeEntityType)) {
					// In Elteno, uniqueness is always evaluated using the string value of each member. The default behavior in such a case is to 
					// sort the unique members by the default Elteno string comparer, which usually results in an incorrect ordering (in this specific context).
					// Instead we force the unique members to be sorted by the external system (our cube engine), which will sort by ie. an explicitly defined member order 
					// in the cube.
					return true;
				}
				return false;
			}
		}

		protected override bool SupportsMinMaxMethod {
			get {
				// Both Min and Max aggregations must be registered for this data type; either one
				// alone is not enough.
				IPublicMethod[] minMaxMethods = DataTable.Capabilites.MethodRegistry.FindAggregationMethods(this.DataType).ToArray();
				bool containsMin = minMaxMethods.Any(m => m.Name.Equals("Min", StringComparison.OrdinalIgnoreCase));
				bool containsMax = minMaxMethods.Any(m => m.Name.Equals("Max", StringComparison.OrdinalIgnoreCase));
				return containsMin && containsMax;
			}
		}

		public override bool IsDistinctKeysMaterialized {
			// valuesAndLabelsView counts as materialized only when its cached value is still valid
			// and the join produced a view; a null view means no distinct keys are available.
			get {
				//Since implementation is single threaded we can assume value to be valid.
				return (valuesAndLabelsView.IsEvaluatedAndValidInLive) && valuesAndLabelsView.Value != null;
			}
		}


		public override DistinctKeys DistinctKeys2 {
			get {
                //Force compute of LabelProvider
                var _ = LabelProvider;
				ViewHandle view = valuesAndLabelsView.Value;
				return view != null ? DistinctKeys.CreateFromView(DataColumn, view) : null;
			}
		}

		protected CxxDataColumn DistinctKeysColumn {
			get {
				if(!SupportsDistinctValues) {
					throw ExceptionHelper.InvalidOperation("Attempt to access distinct values column when not supported.");
				}
				ViewHandle view = valuesAndLabelsView.Value;
				// When the table has no key method the view has no key column, so the value column
				// stands in as the key.
				return view.GetColumn(KeyColumnName) ?? view.GetColumn(ValueColumnName);
			}
		}

		protected CxxDataColumn DistinctValuesColumn {
			get {
				if(!SupportsDistinctValues) {
					throw ExceptionHelper.InvalidOperation("Attempt to access distinct values column when not supported.");
				}
				ViewHandle view = valuesAndLabelsView.Value;
				return view.GetColumn(ValueColumnName);
			}
		}

		/// <summary>
		/// Looks up a key and returns the corresponding value or the same key
		/// if values do not exist.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public override object GetValueForKey(object key) {
			// Without a key method keys and values are the same, so the key is returned as its own
			// value.
			if(DataTable.Capabilites.SupportsKeyMethod) {
				DistinctKeys dk = DistinctKeys2;
				return dk != null ? dk.GetValueForKey(key) : null;
			} 
			return key;
		}

		public override string GetFormattedValueForKey(object key) {
			if(DataTable.Capabilites.SupportsKeyMethod ||
				LabelProvider?.LabelColumnView != null) {
				DistinctKeys dk = DistinctKeys2;
				return dk != null ? dk.GetFormattedValueForKey(key) : null;
			} 
			// With no key method and no label column there is nothing to look up, so the key is
			// formatted directly; a null key gives null.
			return key == null ? null : DataColumn.Properties.Formatter.Format(key);
		}

		public override CxxDataColumn GetKeysColumn(out bool isDistinctAndSorted) {
			if(!SupportsDistinctValues) {
				throw ExceptionHelper.InvalidOperation("Attempt to access distinct values column when not supported.");
			}
			if (DataTable.Capabilites.SupportsKeyMethod) {
				// Both branches report distinct and sorted, because the distinct view is always
				// ordered, either by value or by the external system.
				isDistinctAndSorted = true;
				return DistinctKeysColumn;
			} else {
				isDistinctAndSorted = true;
				return DistinctValuesColumn;
			}
		}

		public override Range FindNumericRange() {
			if (SupportsMinAndMax) {
				MinAndMax minAndMax = MinAndMax2;
				double min, max;
				// Both ends must convert to numbers. Otherwise the range falls back to key
				// positions, so five distinct keys give the range 0 to 4.
				if (DataType.TryConvertToNumeric(minAndMax.Min, out min) && DataType.TryConvertToNumeric(minAndMax.Max, out max)) {
					return new Range(min, max);
				}
				if(SupportsDistinctValues && DistinctKeys2 != null) {
					var keys = DistinctKeys2;
					return new Range(0, keys.Count-1);
				}
			}
			return Range.CreateInvalidRange();
		}

		static readonly StatelessDependencyDeclarer SortedExternalDistinctValuesTrigger = GetSortedExternalDistinctValuesTrigger;
		private static Trigger GetSortedExternalDistinctValuesTrigger(DocumentNode node) {
			InDbDataColumnValues valuesHolder = (InDbDataColumnValues)node;
			// The sorted view is recomputed when the column's properties change, since the
			// Comparer is copied from them, or when the distinct keys column changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(valuesHolder.DataColumn, DataColumn.PropertyNames.Properties),
				Trigger.CreatePropertyTrigger(valuesHolder, PropertyNames.DistinctKeysColumn));
		}

		static readonly StatelessDependencyDeclarer JoinViewTrigger = JoinViewTrigger_;
		static readonly StatelessPropertyComputer<ViewHandle> ComputeJoinView = ComputeJoinView_;
		private static Trigger JoinViewTrigger_(DocumentNode node) {
			var valueHolder = (InDbDataColumnValues)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(valueHolder, DataColumnValues.PropertyNames.DistinctKeys2Impl),
				Trigger.CreateMutablePropertyTrigger<DataColumnValues.LabelColumnProvider>(valueHolder, DataColumnValues.PropertyNames.LabelColumnProvider, LabelColumnProvider.PropertyNames.LabelColumnView)
			);
		}

		private static ViewHandle ComputeJoinView_(DocumentNode node) {
			InDbDataColumnValues c = (InDbDataColumnValues)node;
			ViewHandle unjoinedView = c.sortedExternalDistinctValues.Value;
			// A label column is joined only when one exists and the unjoined view was computed.
			// Otherwise a clone is returned, so this property does not share the handle owned by
			// the sorted-values property.
			if(c.LabelProvider?.LabelColumnView != null && unjoinedView!=null) {
				QuerySource src = new QuerySourceFromViewHandle(unjoinedView.ViewResult,
					c.Context.GetService<GlobalMethodRegistry>(), c.Context.GetService<IDataPropertyRegistry>(), c.Context.GetService<CxxSession>());
				return c.LabelProvider.JoinWithKeyValueView(src);
			} else {
				return (ViewHandle) unjoinedView?.Clone();
			}
		}

		void InitRuntimeNodes(out RuntimeProperty<ViewHandle> sortedExternalDistinctValues,
			out RuntimeProperty<ViewHandle> valuesAndLabelsView) {
			// The join view depends on the sorted distinct values, so DistinctKeys2 is relayed
			// from changes to either property.
			CreateRuntimeProperty(PropertyNames.DistinctKeys2Impl, out sortedExternalDistinctValues, SortedExternalDistinctValuesTrigger,
									 SortedExternalDistinctValuesComputer);
			CreateRuntimeProperty(PropertyNames.JoinView, out valuesAndLabelsView, JoinViewTrigger, ComputeJoinView);
			CreateEventRelay(DataColumnValues.PropertyNames.DistinctKeys2,
				node => Trigger.CreatePropertyTrigger(node, DataColumnValues.PropertyNames.DistinctKeys2Impl,
					InDbDataColumnValues.PropertyNames.JoinView), EventRelayMode.PropagateEventsInAffectedViews);
		}

		#region Helpers

		protected static bool GetHasNull(ViewHandle view) {
			Robustness.ValidateNotNull(view.ViewResult);
			var hasNullColumn = view.GetColumn("HasNull");
			Robustness.Validate(hasNullColumn != null, "The view must have a 'HasNull' column.");
			DataValue hasNullValue = hasNullColumn.RowValues.GetMaxValue();
			// A missing maximum, meaning no rows or only invalid values, counts as having nulls;
			// otherwise a true in any row means nulls are present.
			return (!hasNullValue.HasValidValue || (bool)hasNullValue.ValidValue);
		}

		protected static string CreateDistinctKeyQuery(DocumentNode node, DataColumn dataColumn, out DataTable dataTable, out IDictionary<string, string> logContext, out string viewName) {
			dataTable = dataColumn.Context.GetAncestor<DataTable>();
			string qualifiedSourceColumnExpression = ExpressionUtilities.EscapeQualifiedName(dataColumn.QualifiedName);

			logContext = LogHelper.CreateQueryLogContextFromDocument(Localization.FormatInvariant("Computing Distinct Values for {0}", qualifiedSourceColumnExpression), DataManager.GetDocumentPath(node ?? dataTable));

			StringBuilder query = new StringBuilder();
			query.Append("SELECT ");
			// KeyOf is selected and grouped only when the table supports it. The column order is
			// then Key, Value, so later code reads the value properties at index 1.
			if (dataTable.Capabilites.SupportsKeyMethod) {
				query.AppendFormat("{0}({1})", "KeyOf", qualifiedSourceColumnExpression);
				query.Append(" AS ");
				Utilities.AppendIdentifier(query, KeyColumnName);
				query.Append(", ");
			}
			query.Append(qualifiedSourceColumnExpression);
			query.Append(" AS ");
			Utilities.AppendIdentifier(query, ValueColumnName);
			query.Append(" FROM ");
			Utilities.AppendIdentifier(query, dataTable.Name);
			query.Append(" GROUP BY ");

			if (dataTable.Capabilites.SupportsKeyMethod) {
				query.AppendFormat("{0}({1})", "KeyOf", qualifiedSourceColumnExpression);
				query.Append(", ");
			}
			query.Append(qualifiedSourceColumnExpression);

			// The view name is a fresh GUID, so repeated queries do not collide with each other.
			viewName = ExpressionUtilities.EscapeIdentifier(Guid.NewGuid().ToString());
			return query.ToString();
		}

		protected static MinAndMax ComputeMinAndMaxFromMinMaxView(ViewHandle minMaxView) {
			if (minMaxView.Error != null) {
				return new MinAndMax(minMaxView.Error);
			}
			// Min and Max are read with GetMinValue and GetMaxValue over their columns, so a
			// result with several rows still gives the overall extremes. An invalid value becomes
			// null.
			Debug.Assert(minMaxView.ViewResult.ColumnCount == 2);
			string minColumn = "Min";
			DataValue minValue = minMaxView.GetColumn(minColumn).RowValues.GetMinValue();
			object min = minValue.HasValidValue ? minValue.ValidValue : null;

			string maxColumn = "Max";
			DataValue maxValue = minMaxView.GetColumn(maxColumn).RowValues.GetMaxValue();
			object max = maxValue.HasValidValue ? maxValue.ValidValue : null;
			return new MinAndMax(min, max);
		}

		static readonly StatelessPropertyComputer<ViewHandle> SortedExternalDistinctValuesComputer =
			new StatelessPropertyComputer<ViewHandle>(ComputeSortedExternalDistinctValues);
		protected static ViewHandle ComputeSortedExternalDistinctValues(DocumentNode node) {
			InDbDataColumnValues valuesHolder = (InDbDataColumnValues)node;
			DataColumn dataColumn = valuesHolder.DataColumn;
			DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();



			ViewHandle viewWithKeyColumnAndMaybeOrderByValues = valuesHolder.DistinctKeysView;
			// A null view means the subclass cannot provide distinct keys, and the caller receives
			// null.
			if(viewWithKeyColumnAndMaybeOrderByValues == null) return null;
			CxxCreateViewResult viewWithKeyColumnAndMaybeOrderBy = viewWithKeyColumnAndMaybeOrderByValues.ViewResult;

			IDataPropertyRegistry propertyRegistry = node.Context.GetService<IDataPropertyRegistry>();
			GlobalMethodRegistry methodRegistry = node.Context.GetService<GlobalMethodRegistry>();
			CxxSession session = node.Context.GetService<CxxSession>();

			// An errored view is passed on as a clone so the error reaches consumers without
			// sharing the source handle.
			if (viewWithKeyColumnAndMaybeOrderByValues.Error != null) {
				return (ViewHandle) viewWithKeyColumnAndMaybeOrderByValues.Clone();
			}

			// The view this code wraps must still exist in the data engine; otherwise building on
			// it would fail later.
			if (!session.ColumnManager.Tables.Contains(viewWithKeyColumnAndMaybeOrderBy.ViewId)) {
				throw ExceptionHelper.InvalidOperation("Data engine table {0} does not exist.", viewWithKeyColumnAndMaybeOrderBy.ViewId.LowLevelRepresentation);
			}

			// Use a wrapped properties container to replace the 'Comparer' property with the properties from the data column
			// This will make sure that source sorting is applied
			ImmutableListBuilder<ImmutableDataColumnProperties> properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			if(dataTable.Capabilites.SupportsKeyMethod) {
				properties.Add(viewWithKeyColumnAndMaybeOrderBy.Properties[0]); //KeyColumn
			}
			// The value column sits after the key column when keys are supported, so this offset
			// is 1; otherwise it is 0.
			int offset = dataTable.Capabilites.SupportsKeyMethod ? 1 : 0;

			WrappedPropertyContainer wrappedProperties = new WrappedPropertyContainer(
				viewWithKeyColumnAndMaybeOrderBy.Properties[offset]);
			// Only Comparer is replaced, so ORDER BY follows the data column's sort rules rather
			// than the engine default.
			wrappedProperties.SetProperty("Comparer", dataColumn.Properties.Comparer);
			// Don't set Type, since Type is used to typecheck the sum values and a mismatch will throw an exception. The data type is instead forced in the CXX where it can be converted if needed.
			ImmutableDataColumnProperties valueProps = ImmutableDataColumnProperties.CreateForTypeCheck(wrappedProperties, propertyRegistry);
			properties.Add(valueProps);

			// Don't add a label, since they are instead joined in LabelProvider instead.

			CxxCreateViewResult viewResult = new CxxCreateViewResult(
				Guid.NewGuid().ToString(),
				viewWithKeyColumnAndMaybeOrderBy.ViewId,
				viewWithKeyColumnAndMaybeOrderBy.ColumnNames,
				viewWithKeyColumnAndMaybeOrderBy.ColumnIds,
				properties.Build(),
				viewWithKeyColumnAndMaybeOrderBy.ColumnOrigins,
				CxxQueryExecutionInfoCodes.None,
                CxxQueryExecutionErrorCodes.None );

			StringBuilder builder = new StringBuilder();
			builder.Append("CREATE VIEW ");
			Utilities.AppendIdentifier(builder, Guid.NewGuid().ToString());
			builder.Append(" AS ");
			builder.Append(" SELECT ");
			if(dataTable.Capabilites.SupportsKeyMethod) {
				Utilities.AppendIdentifier(builder, KeyColumnName, viewResult.ViewName);
				builder.Append(" AS ");
				Utilities.AppendIdentifier(builder, KeyColumnName);
				builder.Append(", ");
			}
			Utilities.AppendIdentifier(builder, ValueColumnName, viewResult.ViewName);
			builder.Append(" AS ");
			Utilities.AppendIdentifier(builder, ValueColumnName);
			builder.Append(" FROM ");
			Utilities.AppendIdentifier(builder, viewResult.ViewName);

			// When the external system defines the order, no ORDER BY is added and the view keeps
			// the order returned by the source.
			if (!valuesHolder.UseSortOrderDefinedByExternalSystem) {
				builder.Append(" ORDER BY ");
				Utilities.AppendIdentifier(builder, ValueColumnName);
				builder.Append(" ");
				builder.Append("ASC");
				builder.Append(" ");
			}

			CreateViewExpressionParsed queryExpression = CreateViewExpressionParsed.Create(builder.ToString());
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			typeCheckContext.Add(viewResult);
			CreateViewExpressionTypeChecked queryExpressionTypechecked = queryExpression.CreateTypecheckedExpression(typeCheckContext, viewResult.ViewName);

			if (valuesHolder is SnapshotInDbDataColumnValues) {
				//This is only done in test mode that tries to discover multi threading errors
				Sleep();
			}
			MetadataBuilder builders = new MetadataBuilder(propertyRegistry);
			builders.Add(session, methodRegistry, viewResult, (string)null);

			return new ViewHandle(CxxCreateViewResult.Create(queryExpressionTypechecked, builders.Build(), session), session, methodRegistry);
		}

		protected static void Sleep() {
			if(FeatureToggles.EnableSlowDataMaterialization) {
				// Waits a random time under ten seconds, and only when the feature toggle is on.
				System.Threading.Thread.Sleep(new System.Random().Next(10000));
			}
		}
		#endregion

		public abstract new class PropertyNames : DataColumnValues.PropertyNames {
			protected PropertyNames() { }
			/// <summary>
			/// A group by view on the distinct keys. This path is the one actually resolving the values.
			/// </summary>
			public static readonly PropertyName DistinctKeysColumn = CreatePropertyName("DistinctKeysColumn");
			/// <summary>
			/// A join view of distinctKeysColumn and the labelcolumns.
			/// </summary>
			public static readonly PropertyName JoinView = CreatePropertyName("JoinView");
		}

		protected override string GetCubeEntityType() {
			string cubeEntityType;
			// A missing property gives null rather than an empty string.
			if(!TryGetProperty("EltenoCubeEntityType", out cubeEntityType)) {
				return null;
			}
			return cubeEntityType;
		}
	}
}
